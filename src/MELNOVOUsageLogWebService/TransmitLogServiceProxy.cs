using System;
using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Microsoft.Web.Services3;
using ValleLio.Properties;

namespace ValleLio.MELNOVOUsageLogWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MELNOVOUsageLogWebServiceSoap", Namespace="http://norritor-inc.com/melnovo/usagelog/")]
    public class MELNOVOUsageLogWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback uploadUsageLogFileChunkOperationCompleted;
        
        private System.Threading.SendOrPostCallback checkFileHashOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public MELNOVOUsageLogWebService() {
            this.Url = global::ValleLio.Properties.Settings.Default.ValleLio_MELNOVOUsageLogWebService_MELNOVOUsageLogWebService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event uploadUsageLogFileChunkCompletedEventHandler uploadUsageLogFileChunkCompleted;
        
        public event checkFileHashCompletedEventHandler checkFileHashCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norritor-inc.com/melnovo/usagelog/uploadUsageLogFileChunk", RequestNamespace="http://norritor-inc.com/melnovo/usagelog/", ResponseNamespace="http://norritor-inc.com/melnovo/usagelog/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void uploadUsageLogFileChunk(string fileName, string customerCode, string locationCode, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] buffer, long offset, int fileType) {
            object[] results = this.Invoke("uploadUsageLogFileChunk", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        buffer,
                        offset,
                        fileType});
        }
        
        public void uploadUsageLogFileChunkAsync(string fileName, string customerCode, string locationCode, byte[] buffer, long offset, int fileType) {
            this.uploadUsageLogFileChunkAsync(fileName, customerCode, locationCode, buffer, offset, fileType, null);
        }
        
        public void uploadUsageLogFileChunkAsync(string fileName, string customerCode, string locationCode, byte[] buffer, long offset, int fileType, object userState) {
            if ((this.uploadUsageLogFileChunkOperationCompleted == null)) {
                this.uploadUsageLogFileChunkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadUsageLogFileChunkOperationCompleted);
            }
            this.InvokeAsync("uploadUsageLogFileChunk", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        buffer,
                        offset,
                        fileType}, this.uploadUsageLogFileChunkOperationCompleted, userState);
        }
        
        private void OnuploadUsageLogFileChunkOperationCompleted(object arg) {
            if ((this.uploadUsageLogFileChunkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.uploadUsageLogFileChunkCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norritor-inc.com/melnovo/usagelog/checkFileHash", RequestNamespace="http://norritor-inc.com/melnovo/usagelog/", ResponseNamespace="http://norritor-inc.com/melnovo/usagelog/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string checkFileHash(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encryptedKey, short algoId, short fileType) {
            object[] results = this.Invoke("checkFileHash", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        inputFileHash,
                        inputEncryptedFileHash,
                        encryptedKey,
                        algoId,
                        fileType});
            return ((string)(results[0]));
        }
        
        public void checkFileHashAsync(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, byte[] encryptedKey, short algoId, short fileType) {
            this.checkFileHashAsync(fileName, customerCode, locationCode, inputFileHash, inputEncryptedFileHash, encryptedKey, algoId, fileType, null);
        }
        
        public void checkFileHashAsync(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, byte[] encryptedKey, short algoId, short fileType, object userState) {
            if ((this.checkFileHashOperationCompleted == null)) {
                this.checkFileHashOperationCompleted = new System.Threading.SendOrPostCallback(this.OncheckFileHashOperationCompleted);
            }
            this.InvokeAsync("checkFileHash", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        inputFileHash,
                        inputEncryptedFileHash,
                        encryptedKey,
                        algoId,
                        fileType}, this.checkFileHashOperationCompleted, userState);
        }
        
        private void OncheckFileHashOperationCompleted(object arg) {
            if ((this.checkFileHashCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkFileHashCompleted(this, new checkFileHashCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
namespace ValleLio.MELNOVOUsageLogWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MELNOVOUsageLogWebServiceSoap", Namespace="http://norritor-inc.com/melnovo/usagelog/")]
    public class MELNOVOUsageLogWebServiceWse : Microsoft.Web.Services3.WebServicesClientProtocol {
        
        private System.Threading.SendOrPostCallback uploadUsageLogFileChunkOperationCompleted;
        
        private System.Threading.SendOrPostCallback checkFileHashOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public MELNOVOUsageLogWebServiceWse() {
            this.Url = global::ValleLio.Properties.Settings.Default.ValleLio_MELNOVOUsageLogWebService_MELNOVOUsageLogWebService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event uploadUsageLogFileChunkCompletedEventHandler uploadUsageLogFileChunkCompleted;
        
        public event checkFileHashCompletedEventHandler checkFileHashCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norritor-inc.com/melnovo/usagelog/uploadUsageLogFileChunk", RequestNamespace="http://norritor-inc.com/melnovo/usagelog/", ResponseNamespace="http://norritor-inc.com/melnovo/usagelog/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void uploadUsageLogFileChunk(string fileName, string customerCode, string locationCode, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] buffer, long offset, int fileType) {
            object[] results = this.Invoke("uploadUsageLogFileChunk", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        buffer,
                        offset,
                        fileType});
        }
        
        public void uploadUsageLogFileChunkAsync(string fileName, string customerCode, string locationCode, byte[] buffer, long offset, int fileType) {
            this.uploadUsageLogFileChunkAsync(fileName, customerCode, locationCode, buffer, offset, fileType, null);
        }
        
        public void uploadUsageLogFileChunkAsync(string fileName, string customerCode, string locationCode, byte[] buffer, long offset, int fileType, object userState) {
            if ((this.uploadUsageLogFileChunkOperationCompleted == null)) {
                this.uploadUsageLogFileChunkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnuploadUsageLogFileChunkOperationCompleted);
            }
            this.InvokeAsync("uploadUsageLogFileChunk", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        buffer,
                        offset,
                        fileType}, this.uploadUsageLogFileChunkOperationCompleted, userState);
        }
        
        private void OnuploadUsageLogFileChunkOperationCompleted(object arg) {
            if ((this.uploadUsageLogFileChunkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.uploadUsageLogFileChunkCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norritor-inc.com/melnovo/usagelog/checkFileHash", RequestNamespace="http://norritor-inc.com/melnovo/usagelog/", ResponseNamespace="http://norritor-inc.com/melnovo/usagelog/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string checkFileHash(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] encryptedKey, short algoId, short fileType) {
            object[] results = this.Invoke("checkFileHash", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        inputFileHash,
                        inputEncryptedFileHash,
                        encryptedKey,
                        algoId,
                        fileType});
            return ((string)(results[0]));
        }
        
        public void checkFileHashAsync(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, byte[] encryptedKey, short algoId, short fileType) {
            this.checkFileHashAsync(fileName, customerCode, locationCode, inputFileHash, inputEncryptedFileHash, encryptedKey, algoId, fileType, null);
        }
        
        public void checkFileHashAsync(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, byte[] encryptedKey, short algoId, short fileType, object userState) {
            if ((this.checkFileHashOperationCompleted == null)) {
                this.checkFileHashOperationCompleted = new System.Threading.SendOrPostCallback(this.OncheckFileHashOperationCompleted);
            }
            this.InvokeAsync("checkFileHash", new object[] {
                        fileName,
                        customerCode,
                        locationCode,
                        inputFileHash,
                        inputEncryptedFileHash,
                        encryptedKey,
                        algoId,
                        fileType}, this.checkFileHashOperationCompleted, userState);
        }
        
        private void OncheckFileHashOperationCompleted(object arg) {
            if ((this.checkFileHashCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkFileHashCompleted(this, new checkFileHashCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void uploadUsageLogFileChunkCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void checkFileHashCompletedEventHandler(object sender, checkFileHashCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class checkFileHashCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal checkFileHashCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
