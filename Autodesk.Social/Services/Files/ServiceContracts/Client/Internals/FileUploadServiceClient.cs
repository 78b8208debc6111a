namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class FileUploadServiceClient : System.ServiceModel.ClientBase<IFileUploadService>, IFileUploadService {
        
        public FileUploadServiceClient() {
        }
        
        public FileUploadServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public FileUploadServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileUploadServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileUploadServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string UploadStart(string applicationId, string scopingId, long contentLength, System.Collections.Generic.Dictionary<string, object> attributes, string finishedCallbackUrl) {
            return base.Channel.UploadStart(applicationId, scopingId, contentLength, attributes, finishedCallbackUrl);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadChunkResponse Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileUploadService.UploadChunk(FileUploadMessage request) {
            return base.Channel.UploadChunk(request);
        }
        
        public void UploadChunk(string UploadId, System.IO.Stream Stream) {
            FileUploadMessage inValue = new FileUploadMessage();
            inValue.UploadId = UploadId;
            inValue.Stream = Stream;
            UploadChunkResponse retVal = ((Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileUploadService)(this)).UploadChunk(inValue);
        }
        
        public void UploadFinish(string uploadId) {
            base.Channel.UploadFinish(uploadId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SynchronousFileUploadResponseMessage Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileUploadService.SynchronousUpload(SynchronousFileUploadMessage request) {
            return base.Channel.SynchronousUpload(request);
        }
        
        public string SynchronousUpload(string ApplicationId, System.Collections.Generic.Dictionary<string, object> Attributes, long ContentLength, string ScopingId, System.IO.Stream Stream) {
            SynchronousFileUploadMessage inValue = new SynchronousFileUploadMessage();
            inValue.ApplicationId = ApplicationId;
            inValue.Attributes = Attributes;
            inValue.ContentLength = ContentLength;
            inValue.ScopingId = ScopingId;
            inValue.Stream = Stream;
            SynchronousFileUploadResponseMessage retVal = ((Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileUploadService)(this)).SynchronousUpload(inValue);
            return retVal.FileId;
        }
        
        public void AbortUpload(string uploadId) {
            base.Channel.AbortUpload(uploadId);
        }
    }
}
