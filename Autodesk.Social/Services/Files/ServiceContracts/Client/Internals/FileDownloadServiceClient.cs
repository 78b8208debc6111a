namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class FileDownloadServiceClient : System.ServiceModel.ClientBase<IFileDownloadService>, IFileDownloadService {
        
        public FileDownloadServiceClient() {
        }
        
        public FileDownloadServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FileDownloadServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileDownloadServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileDownloadServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FileDownloadMessageStream Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileDownloadService.DownloadFile(FileDownloadMessage request) {
            return base.Channel.DownloadFile(request);
        }
        
        public System.Collections.Generic.Dictionary<string, object> DownloadFile(ref string FileId, out long StreamLength, out System.IO.Stream Stream) {
            FileDownloadMessage inValue = new FileDownloadMessage();
            inValue.FileId = FileId;
            FileDownloadMessageStream retVal = ((Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileDownloadService)(this)).DownloadFile(inValue);
            FileId = retVal.FileId;
            StreamLength = retVal.StreamLength;
            Stream = retVal.Stream;
            return retVal.Attributes;
        }
    }
}
