namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/files/2009/01", ConfigurationName="Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileDownloadServic" +
        "e")]
    public interface IFileDownloadService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/files/2009/01/IFileDownloadService/DownloadFile", ReplyAction="http://services.example/files/2009/01/IFileDownloadService/DownloadFileResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileFault), Action="http://services.example/files/2009/01/IFileDownloadService/DownloadFileFileFaultFault" +
            "", Name="FileFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.NotFoundFault), Action="http://services.example/files/2009/01/IFileDownloadService/DownloadFileNotFoundFaultFa" +
            "ult", Name="NotFoundFault")]
        [System.ServiceModel.FaultContractAttribute(typeof(Autodesk.Social.Services.Files.ServiceContracts.FileNotYetAvailableFault), Action="http://services.example/files/2009/01/IFileDownloadService/DownloadFileFileNotY" +
            "etAvailableFaultFault", Name="FileNotYetAvailableFault")]
        FileDownloadMessageStream DownloadFile(FileDownloadMessage request);
    }
}
