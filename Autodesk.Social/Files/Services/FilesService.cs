/*
 * Exposes the file upload, download and query service contracts by passing each operation
 * unchanged to an IFiles implementation resolved from the Castle container. The constructor
 * registers the core, files and web Castle config files, and _Files resolves IFiles on first use
 * and keeps it for the life of the service instance. UploadStart returns a string, while
 * UploadChunk, UploadFinish and AbortUpload each take an upload id; SynchronousUpload carries a
 * whole upload in one message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Autodesk.Social.Core.InversionOfControl;
using Autodesk.Social.Services.Files;

using Autodesk.Social.Services.Files.ServiceContracts;

namespace Autodesk.Social.Files.Services
{
    public class FilesService : IFileUploadService, IFileDownloadService, IFilesService
    {
        private IFiles _filesValue; 

        /// <summary>
        /// Registers the same three config files as InitializeComponents.Startup, so the container
        /// holds them before _Files resolves IFiles from this instance.
        /// </summary>
        public FilesService()
        {
            CastleClassFactory.Instance.AddConfigFile("CoreCastle.config");
            CastleClassFactory.Instance.AddConfigFile("FilesCastle.config");
            CastleClassFactory.Instance.AddConfigFile("WebCastle.config");
        }

        public SynchronousFileUploadResponseMessage SynchronousUpload(SynchronousFileUploadMessage message)
        {
            return _Files.SynchronousUpload(message);
        }

        public void AbortUpload(string uploadId)
        {
            _Files.AbortUpload(uploadId);
        }
        
        public string UploadStart(
            string applicationId,
            string scopingId,
            long contentLength,
            Dictionary<string, object> attributes,
            string finishedCallbackUrl
            )
        {
            return _Files.UploadStart(applicationId, scopingId, contentLength, attributes, finishedCallbackUrl);
        }
        
        public void UploadChunk(FileUploadMessage message)
        {
            // Only the message's upload id and stream are passed on.
            _Files.UploadChunk(message.UploadId, message.Stream);
        }

        public void UploadFinish(string uploadId)
        {
            _Files.UploadFinish(uploadId);
        }

        public FileDownloadMessageStream DownloadFile(FileDownloadMessage message)
        {
            return _Files.GetFileContents(message.FileId);
        }

        public FileElement GetFileById(string id)
        {
            return _Files.GetFileById(id);
        }

        public void DeleteFile(string fileId)
        {
            _Files.DeleteFile(fileId);
        }

        public void UpdateFileAttributes(string fileId, Dictionary<string, object> newAttributeValues)
        {
            _Files.UpdateFileAttributes(fileId, newAttributeValues);
        }

        public IList<FileElement> GetFilesThatMatchAttributes(string applicationId, string scopingId, IDictionary<string, object> attributeValuesToMatch)
        {
            // ToList enumerates the returned sequence at once, so the matching work runs inside
            // this call.
            return _Files.GetFilesThatMatchAttributes(applicationId, scopingId, attributeValuesToMatch).ToList();
        }

        /// <summary>
        /// Resolved on first use and cached per service instance. A resolution failure becomes
        /// FaultException&lt;FileFault&gt; with a fixed reason, so no exception text reaches the
        /// client. Nothing is cached then, so the next call tries again.
        /// </summary>
        private IFiles _Files
        {
            get
            {
                if (_filesValue == null)
                {
                    try
                    {
                        _filesValue = CastleClassFactory.Instance.Resolve<IFiles>();
                    }
                    catch (Exception)
                    {
                        var fault = new FileFault();
                        throw new FaultException<FileFault>(fault, new FaultReason("The file service is not available."));
                    }
                }
                return _filesValue;
            }
        }
    }
}
