namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FileDownloadMessage", WrapperNamespace="http://services.example/files/2009/01", IsWrapped=true)]
    public partial class FileDownloadMessage {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://services.example/files/2009/01")]
        public string FileId;
        
        public FileDownloadMessage() {
        }
        
        public FileDownloadMessage(string FileId) {
            this.FileId = FileId;
        }
    }
}
