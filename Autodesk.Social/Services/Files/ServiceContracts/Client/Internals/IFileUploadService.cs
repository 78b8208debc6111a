namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/files/2009/01", ConfigurationName="Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileUploadService")]
    public interface IFileUploadService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/files/2009/01/IFileUploadService/UploadStart", ReplyAction="http://services.example/files/2009/01/IFileUploadService/UploadStartResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileFault), Action="http://services.example/files/2009/01/IFileUploadService/UploadStartFileFaultFault", Name="FileFault")]
        string UploadStart(string applicationId, string scopingId, long contentLength, System.Collections.Generic.Dictionary<string, object> attributes, string finishedCallbackUrl);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/files/2009/01/IFileUploadService/UploadChunk", ReplyAction="http://services.example/files/2009/01/IFileUploadService/UploadChunkResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileFault), Action="http://services.example/files/2009/01/IFileUploadService/UploadChunkFileFaultFault", Name="FileFault")]
        UploadChunkResponse UploadChunk(FileUploadMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/files/2009/01/IFileUploadService/UploadFinish", ReplyAction="http://services.example/files/2009/01/IFileUploadService/UploadFinishResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileFault), Action="http://services.example/files/2009/01/IFileUploadService/UploadFinishFileFaultFault", Name="FileFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.CorruptFileFault), Action="http://services.example/files/2009/01/IFileUploadService/UploadFinishCorruptFileFaultFaul" +
            "t", Name="CorruptFileFault")]
        void UploadFinish(string uploadId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/files/2009/01/IFileUploadService/SynchronousUpload", ReplyAction="http://services.example/files/2009/01/IFileUploadService/SynchronousUploadResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileFault), Action="http://services.example/files/2009/01/IFileUploadService/SynchronousUploadFileFaultFault" +
            "", Name="FileFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileTooLargeFault), Action="http://services.example/files/2009/01/IFileUploadService/SynchronousUploadFileTooLa" +
            "rgeFaultFault", Name="FileTooLargeFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.CorruptFileFault), Action="http://services.example/files/2009/01/IFileUploadService/SynchronousUploadCorruptF" +
            "ileFaultFault", Name="CorruptFileFault")]
        SynchronousFileUploadResponseMessage SynchronousUpload(SynchronousFileUploadMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/files/2009/01/IFileUploadService/AbortUpload", ReplyAction="http://services.example/files/2009/01/IFileUploadService/AbortUploadRespo" +
            "nse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileFault), Action="http://services.example/files/2009/01/IFileUploadService/AbortUploadFileFaultFault" +
            "", Name="FileFault")]
        void AbortUpload(string uploadId);
    }
}
