/*
 * Sends files as SMTP email attachments, one message per file. transmitFilesUsingEmail walks the
 * three lists of a FileList in a fixed order: timestamp files, then mapping XML files after
 * MappingXMLHandler splits them, then usage logs. It hands each list to
 * invokeEmailToTransferFiles, which hashes every file and calls sendSingleFileViaEmail. That
 * method compresses and encrypts the file into a copy beside the original, hashes the copy, and
 * packs both hashes, the encrypted key and the file name into the subject. It then sends the copy
 * with SMTP settings from ConfigurationSettings, and deletes both files only after a successful
 * send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using ValleLio.Properties;
using Microsoft.Web.Services3;

namespace ValleLio
{
    class EmailTransmission
    {

        /// <summary>
        /// Configuration and logger come from shared singleton instances, while _Utility is a new
        /// helper per object, used here for hashing, compression with encryption and Base64
        /// encoding.
        /// </summary>
        private ConfigurationSettings _Config;
        private ErrorHandler _ErrorHandler;
        private Utility _Utility;

        public EmailTransmission()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
            _Utility = new Utility();
        }

        /// <summary>
        /// Per-file outcomes are only logged, at info level, inside invokeEmailToTransferFiles, so
        /// a file that fails does not stop the rest of its list or the lists after it.
        /// </summary>
        public int transmitFilesUsingEmail(FileList listOfFilesToTransfer, Byte[] key, Byte[] encryptedKey, String randomKeyForFileName)
        {
            _ErrorHandler.traceDebugLog("Inside transmitFilesUsingEmail()");
            int ret = 0;
            if (listOfFilesToTransfer.listOfTimeStampFiles.Count() != 0)
            {
                //Transmit time stamp files first
                this.invokeEmailToTransferFiles(listOfFilesToTransfer.listOfTimeStampFiles, (int)Utility.FILETYPE.FILETYPEDATA, key, encryptedKey, randomKeyForFileName);
            }

            if (listOfFilesToTransfer.listOfMappingXMLFiles.Count() != 0)
            {
                // breakUpMapFile fills filesAfterBreakup by ref, and those pieces, not the
                // original mapping files, are what gets emailed as FILETYPEMAPPING.
                List<String> filesAfterBreakup = new List<string>();
                MappingXMLHandler mappingXMLHandler = new MappingXMLHandler();
                ret = mappingXMLHandler.breakUpMapFile(listOfFilesToTransfer.listOfMappingXMLFiles, ref filesAfterBreakup);
                // On a nonzero result nothing from the mapping list is sent, but the usage logs
                // below are still transmitted.
                if (ret != 0)
                {
                    _ErrorHandler.traceErrorLog("Error in transmitting file via email");
                    _ErrorHandler.traceDebugLog("Failure in breaking map files");
                    _ErrorHandler.traceDebugLog("Exiting transmitFilesUsingEmail() - FAIL");
                }
                else if (filesAfterBreakup.Count() != 0)
                {
                    this.invokeEmailToTransferFiles(filesAfterBreakup, (int)Utility.FILETYPE.FILETYPEMAPPING, key, encryptedKey, randomKeyForFileName);
                }
            }

            if (listOfFilesToTransfer.listOfUsageLogFiles.Count() != 0)
            {
                this.invokeEmailToTransferFiles(listOfFilesToTransfer.listOfUsageLogFiles, (int)Utility.FILETYPE.FILETYPEUSAGE, key, encryptedKey, randomKeyForFileName);

            }
            _ErrorHandler.traceDebugLog("Exiting transmitFilesUsingEmail() - SUCCESS");
            return 0;
        }


        /// <summary>
        /// Sends one file outside the list flow, tagged as a usage file; unlike
        /// invokeEmailToTransferFiles it reports failure to the caller through a -1 result and msg.
        /// </summary>
        public int transmitDummyFileUsingEmail(String filePath, Byte[] key, Byte[] encryptedKey, String randomKeyForFileName, out String msg)
        {
            msg = "";
            String osHash = _Utility.calculateFileHash(filePath);
            if (osHash == null || osHash.Length == 0)
            {
                msg = "Error in creating hash.";
                _ErrorHandler.traceDebugLog("Failed to calculate hash. File path: " + filePath);
                return -1;
            }
            return this.sendSingleFileViaEmail(filePath, (int)Utility.FILETYPE.FILETYPEUSAGE, osHash, key, encryptedKey, randomKeyForFileName, out msg);
        }


        /// <summary>
        /// fileType is the numeric Utility.FILETYPE value that ends up in the FileType field of
        /// each mail subject.
        /// </summary>
        private void invokeEmailToTransferFiles(List<String> filesToTransfer, int fileType, Byte[] key, Byte[] encryptedKey,String randomKeyForFileName)
        {
            _ErrorHandler.traceDebugLog("Inside invokeEmailToTransferFiles()");
            String msg = "";
            foreach (String each in filesToTransfer)
            {
                //Every iteration calculate new hash and pass as parameter to sendSingleFile
                msg = "";
                // The hash of the untouched file is needed first because sendSingleFileViaEmail
                // puts it in the subject as fileHash1; a null or empty hash skips the file without
                // any send.
                String osHash = _Utility.calculateFileHash(each);
                if (osHash == null || osHash.Length == 0)
                {
                    _ErrorHandler.traceInfoLog(Path.GetFileName(each) + ": Failed. Error in creating hash.");
                    _ErrorHandler.traceDebugLog("Failed to calculate hash. File path: " + each);
                }
                else if (this.sendSingleFileViaEmail(each, fileType, osHash, key, encryptedKey, randomKeyForFileName, out msg) != 0)
                {
                    _ErrorHandler.traceInfoLog(Path.GetFileName(each) + ": Failed. " + msg);
                    _ErrorHandler.traceDebugLog("File path: " + each);
                }
                else
                {
                    _ErrorHandler.traceInfoLog(Path.GetFileName(each) + ": Success");
                }
            }
            _ErrorHandler.traceDebugLog("Exiting invokeEmailToTransferFiles()");
        }


        /// <summary>
        /// Returns 0 only when the mail was sent and both the original and the encrypted copy were
        /// deleted, otherwise -1.
        /// </summary>
        private int sendSingleFileViaEmail(String filePath, int fileType, String originalFileHash, Byte[] key, Byte[] encryptedKey, String randomKeyForFileName, out String msg)
        {
            _ErrorHandler.traceDebugLog("Inside sendSingleFileViaEmail()");
            msg = "";
            Boolean result = false;

            System.Net.Mail.SmtpClient Client = new System.Net.Mail.SmtpClient();
            System.Net.Mail.MailMessage emailmessage = new System.Net.Mail.MailMessage();
            String newFilePath;
            String eFileName;
            String subject;
            int ret = 0;
            eFileName = "enc" + randomKeyForFileName + "___" + Path.GetFileName(filePath);
            // create a new file name
            newFilePath = Path.GetDirectoryName(filePath) + "\\" + eFileName;

            //    Check file exits or not.
            if (!File.Exists(filePath))
            {
                msg = "File not found: ";
                _ErrorHandler.traceDebugLog("File not found: " + filePath);
                _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaEmail() - FAIL");
                return -1;
            }

            // The file is encrypted with key, while encryptedKey is only placed in the subject; a
            // nonzero result logs the helper's msg and stops before any mail is built.
            ret = this._Utility.createCompressedEncryptedFile(filePath, key, newFilePath, out msg);

            if (ret != 0)
            {
                _ErrorHandler.traceInfoLog(msg);
                return -1;
            }
            // calculate hash on new file name and find its hash
            String encryptedFileHash = _Utility.calculateFileHash(newFilePath);
            // This second hash, taken over the encrypted copy, travels as fileHash2 next to the
            // original file's hash.
            if (encryptedFileHash == null || encryptedFileHash.Length == 0)
            {
                _ErrorHandler.traceInfoLog(Path.GetFileName(newFilePath) + ": Failed. Error in creating hash.");
                _ErrorHandler.traceDebugLog("Failed to calculate hash. File path: " + newFilePath);
                return -1;
            }
            String base64encodedSubject = "";
            // A null result is the failure signal and msg then holds EncodeTo64's reason; the
            // subject carries the Base64 form of eFileName, not the raw name.
            if ((base64encodedSubject = this._Utility.EncodeTo64(eFileName, out msg)) == null)
                return -1;

            // The subject is a space-separated run of Name:value pairs, where Key is the Base64
            // text of encryptedKey and AlgoId is the numeric value of Utility.ALGOID.AES256; the
            // same text is reused as the plain-text body.
            subject = "FileName:" + base64encodedSubject + " CustomerCode:" + _Config.getCustomerCode() + " CustomerLocationCode:" + _Config.getLocationCode() + " FileType:" + fileType + " fileHash1:" + originalFileHash + " fileHash2:" + encryptedFileHash + " Key:" + Convert.ToBase64String(encryptedKey) + " AlgoId:" + (short)Utility.ALGOID.AES256;
            try
            {
                String[] mailToArray = _Config.getMailTo().Split(';');
                for (int i = 0; i < mailToArray.Length - 1; i++)
                    emailmessage.To.Add(mailToArray[i]);

                // The From address also serves as its own display name.
                emailmessage.From = new System.Net.Mail.MailAddress(_Config.getMailFrom(), _Config.getMailFrom(), System.Text.Encoding.UTF8);

                // CC is optional, and a null or empty setting adds no CC recipients.
                if (_Config.getMailCC() != null && _Config.getMailCC().Length != 0)
                {
                    String[] mailCCArray = _Config.getMailCC().Split(';');
                    for (int i = 0; i < mailCCArray.Length - 1; i++)
                        emailmessage.CC.Add(mailCCArray[i]);
                }

                emailmessage.Subject = subject;
                emailmessage.SubjectEncoding = System.Text.Encoding.UTF8;
                emailmessage.Body = subject;
                emailmessage.BodyEncoding = System.Text.Encoding.UTF8;
                emailmessage.IsBodyHtml = false;
                // The Attachment opens newFilePath and keeps it open until emailmessage is
                // disposed in the finally block, which must happen before that file can be
                // deleted.
                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(newFilePath);
                attachment.ContentDisposition.DispositionType = "attachment;";
                emailmessage.Attachments.Add(attachment);



                Client.Credentials = new System.Net.NetworkCredential(_Config.getMailUserName(), _Config.getMailPassWord());
                Client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                Client.Port = _Config.getSMTPServerPort();
                Client.Host = _Config.getSMTPServerHost();
                
                if (_Config.getMailSSL() != null)
                {
                    // Only the text FALSE, in any letter case, turns SSL off; any other value such
                    // as "no" or "0" turns it on, and a missing setting turns it off.
                    Client.EnableSsl = (_Config.getMailSSL().ToUpper().CompareTo("FALSE") == 0) ? false : true;
                }
                else
                {
                    Client.EnableSsl = false;
                }
                
                // SmtpClient.Timeout is in milliseconds, so 3000000 allows 50 minutes for the
                // send.
                Client.Timeout = 3000000;
            }
            catch (Exception e)
            {
                // Any error while building the message or client, such as a malformed address,
                // ends the method here before anything is sent.
                msg = "E-mail initialization failed.Exception: " + e.Message;
                _ErrorHandler.traceExceptionLog(e);
                emailmessage.Dispose();
                _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaEmail() - FAIL");
                return -1;
            }

            try
            {

                Client.Send(emailmessage);
                result = true;

            }
            catch (Exception e)
            {
                // Joins the messages of the whole InnerException chain with no separator, so both
                // the SMTP failure and its underlying cause reach msg; for example "Failure
                // sending mail." runs straight into the socket error text.
                Exception currEx = e;
                String exceptionMsg = String.Empty;
                while (currEx != null)
                {
                    exceptionMsg += currEx.Message;
                    currEx = currEx.InnerException;
                }
                _ErrorHandler.traceExceptionLog(e);
                msg = "E-mail transmission failed.Exception: " + exceptionMsg;
            }
            finally
            {
                _ErrorHandler.traceDebugLog("Dispose mail object.");
                try
                {
                    // Disposing the message also disposes its attachment, closing the handle on
                    // newFilePath so File.Delete below can remove it; a dispose failure is only
                    // logged.
                    emailmessage.Dispose();
                }
                catch (Exception e)
                {
                    _ErrorHandler.traceErrorLog("SMTP mail dispose failure: " + e.Message);
                }
            }

            // After a failed send both the original and its encrypted copy stay on disk.
            if (result)
            {
                _ErrorHandler.traceDebugLog("File emailed successfully, deleting file");
                try
                {
                    System.IO.File.Delete(filePath);
                    System.IO.File.Delete(newFilePath);
                }
                catch (Exception e)
                {
                    // A delete failure turns an already delivered mail into a -1 result, with the
                    // exception text in msg.
                    msg = e.Message;
                    _ErrorHandler.traceDebugLog("Unable to delete file");
                    _ErrorHandler.traceExceptionLog(e);
                    _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaEmail() - FAIL");
                    return -1;

                }
                _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaEmail() - SUCCESS");
                return 0;
            }
            _ErrorHandler.traceDebugLog("Exiting sendSingleFileViaEmail() - FAIL");
            return -1;
        }
    }
}
