/*
 * Service contract for uploading files, either in chunks or in one synchronous message. The
 * chunked path has UploadStart, which returns a string, and UploadChunk, UploadFinish and
 * AbortUpload, which each take an upload id. SynchronousUpload sends metadata in headers and the
 * content as the message body. Each operation can raise FileFault; only UploadFinish and
 * SynchronousUpload declare CorruptFileFault, and only SynchronousUpload declares
 * FileTooLargeFault.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Autodesk.Social.Services.Files.ServiceContracts
{
    [ServiceContract(Namespace = ServiceNamespaces.FilesService)]
    public partial interface IFileUploadService
    {
        /// <summary>
        /// finishedCallbackUrl is passed with the start request, ahead of any chunk.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (FileFault))]

        string UploadStart(string applicationId,
                           string scopingId,
                           long contentLength,
                           Dictionary<string, object> attributes,
                           string finishedCallbackUrl);

        /// <summary>
        /// Each chunk is sent as its own message, the upload id in a header and the data as the
        /// body.
        /// </summary>
        [FaultContract(typeof(FileFault))]
        [OperationContract]
        void UploadChunk(FileUploadMessage message);

        /// <summary>
        /// The chunked path's one point where CorruptFileFault is declared.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileFault))]
        [FaultContract(typeof(CorruptFileFault))]
        void UploadFinish(string uploadId);

        /// <summary>
        /// Only this operation declares FileTooLargeFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileFault))]
        [FaultContract(typeof(FileTooLargeFault))]
        [FaultContract(typeof(CorruptFileFault))]
        SynchronousFileUploadResponseMessage SynchronousUpload(SynchronousFileUploadMessage message);

        [OperationContract]
        [FaultContract(typeof (FileFault))]
        void AbortUpload(string uploadId);
    }

    [MessageContract]
    public partial class FileUploadMessage
    {
        [MessageHeader]
        public string UploadId { get; set; }

        /// <summary>
        /// The single body member, so this message can be streamed.
        /// </summary>
        [MessageBodyMember]
        public Stream Stream { get; set; }
    }

    [MessageContract]
    public partial class SynchronousFileUploadMessage
    {
        [MessageHeader]
        public string ApplicationId { get; set; }

        [MessageHeader]
        public string ScopingId { get; set; }

        /// <summary>
        /// The declared length travels as a header alongside the streamed body.
        /// </summary>
        [MessageHeader]
        public long ContentLength { get; set; }

        [MessageHeader]
        public Dictionary<string, object> Attributes { get; set; }

        [MessageBodyMember]
        public Stream Stream { get; set; }
    }

    [MessageContract]
    public partial class SynchronousFileUploadResponseMessage
    {
        /// <summary>
        /// The new file's id comes back in a header.
        /// </summary>
        [MessageHeader]
        public string FileId { get; set; }
    }
}
