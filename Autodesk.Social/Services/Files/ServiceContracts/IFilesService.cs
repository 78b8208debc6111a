/*
 * Service contract for file metadata: fetch, delete and re-attribute by id, and search by
 * attributes. Every operation declares FileFault; NotFoundFault is declared only on the three
 * operations that take a single file id.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Autodesk.Social.Services.Files.ServiceContracts
{
    [ServiceContract(Namespace = ServiceNamespaces.FilesService)]
    public partial interface IFilesService
    {
        [OperationContract]
        [FaultContract(typeof (NotFoundFault))]
        [FaultContract(typeof (FileFault))]
        FileElement GetFileById(string id);

        [OperationContract]
        [FaultContract(typeof (NotFoundFault))]
        [FaultContract(typeof (FileFault))]
        void DeleteFile(string fileId);

        [OperationContract]
        [FaultContract(typeof (NotFoundFault))]
        [FaultContract(typeof (FileFault))]
        void UpdateFileAttributes(string fileId, Dictionary<string, object> newAttributeValues);

        /// <summary>
        /// Search is scoped by application and scoping id, and declares no NotFoundFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (FileFault))]
        IList<FileElement> GetFilesThatMatchAttributes(string applicationId, string scopingId,
                                                       IDictionary<string, object> attributeValuesToMatch);
    }
}
