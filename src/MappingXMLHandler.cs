/*
 * Finds mapping XML files and splits any that exceed the configured mail attachment size into
 * numbered parts written to the spool. It also copies files into the spool under time-prefixed
 * names, with an optional backup copy in the handler directory. Configuration and the error log
 * are shared singletons fetched in the constructor. breakUpMapFile fills the caller's list with
 * paths to transmit and deletes each source it split. prepareMappingXMLSpool first deletes every
 * .xml already in the spool, and that includes parts breakUpMapFile wrote there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace ValleLio
{
    class MappingXMLHandler
    {
        private ConfigurationSettings _Config;
        private ErrorHandler _ErrorHandler;
        private Utility _Utility;

        public MappingXMLHandler()
        {
            _Config = ConfigurationSettings.instance;
            _ErrorHandler = ErrorHandler.instance;
            _Utility = new Utility();
        }

        /// <summary>
        /// Accepts a file only if its extension is .xml in any case, it parses as XML, and the
        /// Product attribute of the first map element starts with the 28-character product name
        /// that breakUpMapFile also writes. A missing map element or attribute, a value shorter
        /// than 28 characters, or a parse error throws inside the try, so the method returns false.
        /// </summary>
        public bool isValidMappingXML(string filePath)
        {
            try
            {
                _ErrorHandler.traceDebugLog("Validating file for Mapping XML: " + filePath);
                if (!(Path.GetExtension(filePath).ToLower().Equals(".xml")))
                {
                    return false;
                }

                XmlDocument mapFile = new XmlDocument();
                using (XmlTextReader xmlReader = new XmlTextReader(filePath))
                {
                    xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    xmlReader.XmlResolver = null;
                    mapFile.Load(xmlReader);
                }

                XmlNodeList mapList = mapFile.GetElementsByTagName("map");
                string val = mapList[0].Attributes["Product"].Value;                
                if(!(val.Substring(0,28).Equals("Sentinel RMS License Manager")))
                {
                    _ErrorHandler.traceDebugLog("NOT a valid mapping XML file");
                    return false;
                }
                _ErrorHandler.traceDebugLog("Valid mapping XML file");
                return true;

            }
            catch (Exception ex)
            {
                _ErrorHandler.traceErrorLog("listing xml file failed.");
                _ErrorHandler.traceExceptionLog(ex);
                _ErrorHandler.traceDebugLog("Exception while validating file for mapping xml" + filePath);
                _ErrorHandler.traceDebugLog("This file will not be processed as mapping xml");
                return false;
            }
        }

        
        /// <summary>
        /// Returns -1 only when the spool or handler directory cannot be created. A file that fails
        /// to copy is logged and skipped, and the method still returns 0.
        /// </summary>
        public int prepareMappingXMLSpool(List<string> listOfMappingXMLs)
        {
            _ErrorHandler.traceDebugLog("Inside prepareMappingXMLSpool()");

            List<string> filesToProceed = listOfMappingXMLs;
            int counter = 0;

            /* EARLIER DIRECTLY FILES WERE TRANSMITTED FROM WORKING DIR NOW, THEY CAN HAVE BEEN BROKEN DOWN IN TO PIECES, SO MOVING TO SPOOL */

            string spoolPath = _Config.getSpoolDirectory();
            string handlerDir = _Config.getHandler();  // use to backup files of for debugging

            // This is to remove all the map files (only xml) if they already exist in the spool.
            // Since they take too much time to calculate hash, redundant maps can create problems in the sequence
            try
            {
                // This runs before the spool directory is created, so a missing spool only raises
                // DirectoryNotFoundException, which is logged below. Only that and
                // FileNotFoundException are caught; any other error from the deletion leaves the
                // method.
                string[] allXmlMapFiles = Directory.GetFiles(spoolPath, "*.xml");

                if (allXmlMapFiles != null)
                {
                    if (allXmlMapFiles.Length > 0)
                    {
                        foreach (string mapFile in allXmlMapFiles)
                        {
                            File.Delete(mapFile);
                        }
                    }
                }
            }
            catch (DirectoryNotFoundException e)
            {
                _ErrorHandler.traceExceptionLog(e);
            }

            catch (FileNotFoundException ee)
            {
                _ErrorHandler.traceExceptionLog(ee);            
            }

            string msg = "";
            if (_Utility.createDirectoryIfNotExist(spoolPath, out msg) == -1)
            {
                _ErrorHandler.traceErrorLog("Error in creating spool directory: " + spoolPath + " " + msg);
                _ErrorHandler.traceDebugLog("Exiting prepareMappingXMLSpool - FAIL");
                return -1;
            }

            // An empty handler setting turns off the backup copy for every file in the loop.
            if (handlerDir.Length != 0)
            {
                if (_Utility.createDirectoryIfNotExist(handlerDir, out msg) == -1)
                {
                    _ErrorHandler.traceErrorLog("Error in creating handler directory: " + handlerDir + " " + msg);
                    _ErrorHandler.traceDebugLog("Exiting prepareUsageLogSpool - Fail");
                    return -1;
                }
            }

            for (counter = 0; counter < filesToProceed.Count; counter++)
            {
                msg = "";
                string oldFileName = "";
                try
                {
                    oldFileName = Path.GetFileName(filesToProceed[counter]);
                }
                catch (Exception e)
                {
                    _ErrorHandler.traceInfoLog(oldFileName + ": Failed. " + "Exception: " + e.Message);
                }
                // The name gets a 14-digit local time prefix and an underscore, so map.xml becomes
                // yyyyMMddHHmmss_map.xml with the current time filled in. The prefix has
                // one-second resolution, so two sources with the same name handled in the same
                // second get the same target; the later copy then fails and is skipped.
                string newFileName = Utility.preFixTimeStampToFileName(oldFileName);

                string targetPath = spoolPath + "\\" + newFileName;
                try
                {
                    oldFileName = Path.GetFileName(filesToProceed[counter]);
                }
                catch (Exception e)
                {
                    _ErrorHandler.traceInfoLog(oldFileName + ": Failed. " + "Exception: " + e.Message);
                }
                msg = oldFileName + " as " + newFileName;
                
                // The backup copy comes first. If it fails, the file is neither spooled nor
                // deleted and remains where it was.
                if (handlerDir.Length != 0)
                {
                    string handlerPath = handlerDir+"\\"+newFileName;
                    try
                    {
                        File.Copy(filesToProceed[counter],handlerPath);
                    }
                    catch (Exception e)
                    {
                        _ErrorHandler.traceInfoLog(msg + ": Failed. Unable to copying to Hander." + "Exception: " + e.Message);
                        _ErrorHandler.traceDebugLog(e.StackTrace);
                        continue;
                    }
                }
                try
                {
                    // File.Copy is called without overwrite, so an existing file at the target
                    // throws and the source is left in place. The loop goes on to
                    // deleteOldXMLMapFile only when both copies succeed.
                    File.Copy(filesToProceed[counter], targetPath);
                    _ErrorHandler.traceInfoLog(msg + ": Success");
                }
                catch(Exception e)
                {                    
                    _ErrorHandler.traceInfoLog(msg + ": Failed. Unable to copy to Spool." + "Exception: " + e.Message);
                    _ErrorHandler.traceDebugLog(e.StackTrace);
                    continue;
                }

                // After copying to Spool, delete it, if it is not original map file sent from Sentinel side.
                deleteOldXMLMapFile(filesToProceed[counter]);
            }

            _ErrorHandler.traceDebugLog("Exiting prepareMappingXMLSpool - SUCCESS");
            return 0;
        }

        /***************************************************************************/
        /*** This method deletes xml maps from the working directory ***************/
        /*** those are not the original sent by the Sentinel ***********************/
        /***************************************************************************/

        private int deleteOldXMLMapFile(string filePath)
        {
            try
            {
                string originalUsageLogFile = _Config.getUsageLogFile();
                string originalMapFileName = Path.GetFileNameWithoutExtension(originalUsageLogFile);
               
                // Base names are compared without extension and case-sensitively. A map named like
                // the configured usage log file (usage.xml beside usage.log) is kept, and every
                // other source is removed. Errors are only logged, and the method returns 0 in
                // every case.
                if (!(Path.GetFileNameWithoutExtension(filePath).Equals(originalMapFileName)))
                {
                    File.Delete(filePath);
                }
            }
            catch (FileNotFoundException e)
            {
                _ErrorHandler.traceDebugLog("Map file not found. " + "File: " + filePath);                
                _ErrorHandler.traceExceptionLog(e);
            }
            catch (Exception e)
            {
                _ErrorHandler.traceInfoLog("Map file deletion failed. " + "File: " + filePath);                
                _ErrorHandler.traceExceptionLog(e);
            }
            return 0;
        }




        /***************************************************************************/
        /*** This method breaks mapping files sent by Sentinel ********************/
        /*** into smaller based on size received in Response Block from Sentinel **/
        /***************************************************************************/

        public int breakUpMapFile(List<string> filesToTransfer, ref List<string> newListOfMapFiles)
        {
            // Files at or below the size limit are added to newListOfMapFiles unchanged. Each
            // larger one is replaced in that list by parts named 0.name, 1.name and so on in the
            // spool, and is then deleted. Parts are built line by line, so the source must hold
            // each mapRecord element complete on one line.
            _ErrorHandler.traceDebugLog("Inside breakUpMapFile()");

            // Only the value false, in any case, skips the work; then nothing is added to
            // newListOfMapFiles and 0 is returned. Any other value, including an empty one,
            // proceeds.
            if (_Config.getAllowMapFileTransmission().ToLower().Equals("false"))
            {
                _ErrorHandler.traceDebugLog("Exiting breakUpMapFile - SUCCESS");
                return 0;
            }

            /* PROCESS PROLOGUE */
            _ErrorHandler.traceDebugLog("Processing");

            /* RECOGNISING FILES THAT HAS TO BE BROKEN INTO SMALLER PIECES */
            foreach (string filePath in filesToTransfer)
            {
                FileInfo fileInfo = new FileInfo(filePath);
                string fileName = Path.GetFileName(filePath);

                bool splitFile = true;

                long mailAttachmentThresholdSize = _Config.getMailAttachmentSizeInBytes();
                if (fileInfo.Length <= mailAttachmentThresholdSize)
                {
                    splitFile = false;
                }

                if (!splitFile)
                {
                    newListOfMapFiles.Add(filePath);
                    continue;
                }

                // The file size is greater than the specified one, so need to brake it.
                bool mapRecordAdded = false;
                               
                // This calculates number of splits that I should create
                long numOfFiles = fileInfo.Length / mailAttachmentThresholdSize;
                long processedOrFixedLines = 0;
                long fixedSize = 0;

                long newSize = 0;

                // The part count is the size divided by the limit, rounded up. A 2,500,000-byte
                // file with a 1,000,000-byte limit gives 2 above, then 3 here.
                if ((fileInfo.Length % mailAttachmentThresholdSize) != 0)
                {
                    numOfFiles++;
                }

                long totalLines = File.ReadAllLines(filePath).Length;
                // Lines are shared out by integer division. For example, 901 lines over 3 parts
                // gives 300 per part, and the leftover line is picked up by the extra final pass
                // of the loop below.
                long linesToScanInOneFile = (totalLines / numOfFiles);

                // Returning here leaves earlier files already in newListOfMapFiles and leaves this
                // source undeleted.
                if (linesToScanInOneFile <= 0)
                {
                    _ErrorHandler.traceErrorLog("Attachment size is less then single line in file.");
                    _ErrorHandler.traceDebugLog("Exiting breakUpMapFile - FAIL");
                    return -1;
                }

                StreamReader reader = new StreamReader(filePath);
                
                // The bound is inclusive, which gives one pass more than numOfFiles to take the
                // remainder of the division.
                for (int counter = 0; counter <= numOfFiles; counter++)
                {
                    string newFileName = counter + "." + fileName;
                    _ErrorHandler.traceDebugLog("File name:" + fileName);
                   
                    try
                    {
                        mapRecordAdded = false;
                        if (numOfFiles == counter)
                        {
                            // On the last pass the remaining lines are taken. With 901 lines and
                            // 300 per part this is 901 - 3*300 = 1; with 900 lines it is 0, and
                            // the check below ends the loop.
                            linesToScanInOneFile = totalLines - counter * linesToScanInOneFile;
                        }

                        if (linesToScanInOneFile == 0)
                        {
                            break;
                        }

                        XmlDocument doc = new XmlDocument();
                        XmlNode xmlDec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                        doc.AppendChild(xmlDec);                        

                        // Every part gets a root map element with the same Product value that
                        // isValidMappingXML checks, so the parts are themselves recognised as
                        // mapping XML.
                        XmlNode xmlNodeRootMap = doc.CreateElement("map");
                        XmlAttribute xmlAttributeForXmlMapTag = xmlNodeRootMap.OwnerDocument.CreateAttribute("Product");
                        xmlAttributeForXmlMapTag.Value = "Sentinel RMS License Manager";
                        xmlNodeRootMap.Attributes.Append(xmlAttributeForXmlMapTag);

                        for (int c = 0; c < linesToScanInOneFile; c++)
                        {
                            string mapRecordString = null;

                            if ((c + processedOrFixedLines) >= totalLines)
                            {
                                break;
                            }

                            mapRecordString = reader.ReadLine();

                            string[] items = mapRecordString.Split(' ');
                            int itemIndex = 0;

                            // Leading spaces yield empty tokens. This finds the first non-empty
                            // token, or stops at the last token when all are empty, as for a blank
                            // line.
                            for (itemIndex = 0; itemIndex < items.Length - 1; itemIndex++)
                            {
                                if (!(items[itemIndex].Equals("")))
                                {
                                    break;
                                }
                            }

                            // Only lines whose first word is one of these three literal forms are
                            // copied. Every other line, such as the declaration or the root tags,
                            // is read and counted but left out.
                            if (items[itemIndex].Equals("<mapRecord") || items[itemIndex].Equals("\t<mapRecord") || items[itemIndex].Equals("/t<mapRecord"))
                            {
                                /* AGAIN WRAPPING THE STRING INTO XMLDOCUMENT */

                                XmlDocument mapRecordDoc = new XmlDocument();
                                mapRecordDoc.XmlResolver = null;
                                // The line is parsed on its own, so a record spread over several
                                // lines throws, and the catch below ends the parts for this file.
                                mapRecordDoc.LoadXml(mapRecordString);
                                XmlNode mapRecordElement = mapRecordDoc.DocumentElement;



                                doc.AppendChild(xmlNodeRootMap);
                                XmlNode xmlNodeMapRecordElem = doc.CreateElement("mapRecord");
                                XmlAttribute xmlAttributeOriginalXmlMapRecordTag = doc.CreateAttribute("Original");
                                // Only the Original and Anonymous attributes are carried over. If
                                // either is missing, .Value on null throws and is handled by the
                                // catch below.
                                xmlAttributeOriginalXmlMapRecordTag.Value = mapRecordElement.Attributes["Original"].Value;
                                xmlNodeMapRecordElem.Attributes.Append(xmlAttributeOriginalXmlMapRecordTag);
                                XmlAttribute xmlAttributeAnonymousXmlMapRecordTag = doc.CreateAttribute("Anonymous");
                                xmlAttributeAnonymousXmlMapRecordTag.Value = mapRecordElement.Attributes["Anonymous"].Value;
                                xmlNodeMapRecordElem.Attributes.Append(xmlAttributeAnonymousXmlMapRecordTag);
                                xmlNodeRootMap.AppendChild(xmlNodeMapRecordElem);
                                // this part holds at least one map record
                                mapRecordAdded = true;
                            }
                        }

                        // A pass that found no record writes no part and ends splitting for this
                        // file.
                        if (!mapRecordAdded)
                        {
                            break;
                        }

                        /* ACCESSING FILE FOR WRITING */
                        string outputPath = _Config.getSpoolDirectory() + "\\" + newFileName;
                        XmlTextWriter xmlWriter = new XmlTextWriter(outputPath, null);

                        xmlWriter.Formatting = Formatting.Indented;
                        doc.Save(xmlWriter);
                        xmlWriter.Close();
                        newListOfMapFiles.Add(outputPath);

                        // This counts the source lines consumed by parts kept so far, and it is
                        // used to rewind the reader if a part has to be redone.
                        processedOrFixedLines = processedOrFixedLines + linesToScanInOneFile;

                        FileInfo newFileInfo = new FileInfo(outputPath);
                        fixedSize = fixedSize + newFileInfo.Length;

                        /* THIS IS DONE TO FIX SIZE OF FILE TO LESS THAN THRESHOLD */
                        if(newFileInfo.Length > mailAttachmentThresholdSize)
                        {
                            // An oversized part is discarded. It is taken off the list, the part
                            // count rises, the lines counted for it are given back, and its file
                            // is deleted below.
                            newListOfMapFiles.Remove(outputPath);  // remove from List
                            numOfFiles = numOfFiles + 1;
                            processedOrFixedLines = processedOrFixedLines - linesToScanInOneFile;

                            // Keeps raising the count until the integer quotient actually changes.
                            // With 900 lines at 300 per part, 4 parts gives 225, and the part is
                            // redone with 225 lines. The quotient can reach 0 (10 lines at 1 per
                            // part gives 10/11 = 0); the next pass then stops at the zero check.
                            for (; ; )
                            {
                                newSize = totalLines / numOfFiles;
                                if (newSize != linesToScanInOneFile)
                                {
                                    break;
                                }
                                else
                                {
                                    numOfFiles = numOfFiles + 1;
                                }
                            }
                            linesToScanInOneFile = newSize;

                            reader.Close();
                            // Reopening the file and skipping the lines of the kept parts puts the
                            // reader back at the start of the rejected part.
                            reader = new StreamReader(filePath);
                            if (processedOrFixedLines > 0)
                            {
                                for (int cc = 0; cc < processedOrFixedLines; cc++)
                                {
                                    reader.ReadLine();
                                }
                            }
                            File.Delete(outputPath);  // delete the oversized file from spool, 
                            // Together with the loop's increment, this reruns the same part number
                            // with the smaller quota.
                            counter = counter - 1;  // to repeat the process
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception stops the parts for this file, and parts already written
                        // stay in the list.
                        _ErrorHandler.traceExceptionLog(ex);
                        break;
                    }
                }

                // Every exit from the loop above comes here, so the reader is closed once.
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                // numOfFiles is the planned count, raised by any resizing, and can differ from the
                // number of parts actually written.
                _ErrorHandler.traceInfoLog(buildMessage(fileName, numOfFiles));
                // The source is deleted after the loop on every path through it, including the
                // breaks for exceptions and record-less passes.
                File.Delete(filePath);
            }

            _ErrorHandler.traceDebugLog("Exiting breakUpMapFile - SUCCESS");
            return 0;
        }
        private string buildMessage(string fileName, long fileNumber)
        {                        
            /* TO BUILD UP STRING OVER AND OVER, CREATED A SEPARATE FUNCTION */
            return fileName + " is splitted into " + fileNumber + " part/s.";
        }
    }
}
