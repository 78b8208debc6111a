using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;

namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals
{
	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[ServiceContract(ConfigurationName = "Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFilesService", Namespace = "http://services.example/files/2009/01")]
	public interface IFilesService
	{
		[FaultContract(typeof(FileFault), Action = "http://services.example/files/2009/01/IFilesService/GetFileByIdFileFaultFault", Name = "FileFault")]
		[FaultContract(typeof(NotFoundFault), Action = "http://services.example/files/2009/01/IFilesService/GetFileByIdNotFoundFaultFault", Name = "NotFoundFault")]
		[OperationContract(Action = "http://services.example/files/2009/01/IFilesService/GetFileById", ReplyAction = "http://services.example/files/2009/01/IFilesService/GetFileByIdResponse")]
		FileElement GetFileById(string id);

		[FaultContract(typeof(FileFault), Action = "http://services.example/files/2009/01/IFilesService/DeleteFileFileFaultFault", Name = "FileFault")]
		[FaultContract(typeof(NotFoundFault), Action = "http://services.example/files/2009/01/IFilesService/DeleteFileNotFoundFaultFault", Name = "NotFoundFault")]
		[OperationContract(Action = "http://services.example/files/2009/01/IFilesService/DeleteFile", ReplyAction = "http://services.example/files/2009/01/IFilesService/DeleteFileResponse")]
		void DeleteFile(string fileId);

		[FaultContract(typeof(FileFault), Action = "http://services.example/files/2009/01/IFilesService/UpdateFileAttributesFileFaultFault", Name = "FileFault")]
		[FaultContract(typeof(NotFoundFault), Action = "http://services.example/files/2009/01/IFilesService/UpdateFileAttributesNotFoundFaultFault", Name = "NotFoundFault")]
		[OperationContract(Action = "http://services.example/files/2009/01/IFilesService/UpdateFileAttributes", ReplyAction = "http://services.example/files/2009/01/IFilesService/UpdateFileAttributesResponse")]
		void UpdateFileAttributes(string fileId, Dictionary<string, object> newAttributeValues);

		[FaultContract(typeof(FileFault), Action = "http://services.example/files/2009/01/IFilesService/GetFilesThatMatchAttributesFileFaultFault", Name = "FileFault")]
		[OperationContract(Action = "http://services.example/files/2009/01/IFilesService/GetFilesThatMatchAttributes", ReplyAction = "http://services.example/files/2009/01/IFilesService/GetFilesThatMatchAttributesResponse")]
		FileElement[] GetFilesThatMatchAttributes(string applicationId, string scopingId, Dictionary<string, object> attributeValuesToMatch);
	}
}
