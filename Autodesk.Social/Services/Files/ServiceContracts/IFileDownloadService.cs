/*
 * Service contract for downloading a file's contents. The request carries only the file id in a
 * header; the response carries id, attributes and stream length as headers, with the stream as the
 * sole body member, which lets the content be streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Social.Services.Files.ServiceContracts
{
    [ServiceContract(Namespace = ServiceNamespaces.FilesService)]
    public partial interface IFileDownloadService
    {
        /// <summary>
        /// Declares three typed faults: a general FileFault, NotFoundFault for an unknown id, and
        /// FileNotYetAvailableFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileFault))]
        [FaultContract(typeof(NotFoundFault))]
        [FaultContract(typeof(FileNotYetAvailableFault))]
        FileDownloadMessageStream DownloadFile(FileDownloadMessage message);
    }

    [MessageContract]
    public partial class FileDownloadMessage
    {
        [MessageHeader]
        public string FileId { get; set; }
    }

    [MessageContract]
    public partial class FileDownloadMessageStream : IDisposable
    {
        [MessageHeader]
        public string FileId { get; set; }

        [MessageHeader]
        public IDictionary<string, Object> Attributes { get; set; }

        /// <summary>
        /// Lets the receiver know the content length without reading the stream.
        /// </summary>
        [MessageHeader]
        public long StreamLength { get; set; }

        [MessageBodyMember]
        public Stream Stream { get; set; }

        #region IDisposable Members

        /// <summary>
        /// Disposing twice is harmless: the stream is set to null after the first call, so the null
        /// check skips later calls.
        /// </summary>
        public void Dispose()
        {
            if (null != Stream)
            {
                Stream.Dispose();
                Stream = null;
            }
        }

        #endregion
    }
}
