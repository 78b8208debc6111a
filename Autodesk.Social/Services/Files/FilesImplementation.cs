/*
 * Runs the file service's upload, download, attribute and delete operations over a repository of
 * file records and a storage of file contents. A chunked upload goes UploadStart, then any number
 * of UploadChunk calls that append to a temporary file under the settings' temp path and advance
 * the record's BytesUploaded, then UploadFinish. UploadFinish checks the byte count, marks the
 * record Processing and hands the temporary file to a background save. That save reports through
 * three private callbacks, which delete the temporary file, complete or delete the record, and
 * send the caller's completion callback. SynchronousUpload writes straight to storage and removes
 * the record if anything fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Social.Core;
using Autodesk.Social.Core.ExceptionHandling;
using Autodesk.Social.Core.Files;
using Autodesk.Social.Services.Files.Configuration;
using Autodesk.Social.Services.Files.Repository;
using Autodesk.Social.Services.Files.Internals;
using Autodesk.Social.Services.Files.ServiceContracts;
using Castle.Core;
using Castle.Core.Logging;
using FileMode = System.IO.FileMode;


namespace Autodesk.Social.Services.Files
{
    [SoapFaultExceptionHandling(DefaultFault = typeof(FileFault))]
    [Interceptor(typeof(ExceptionInterceptor))]
    public class FilesImplementation : IFiles
    {
        #region Privates

        private readonly IFileRepository _fileRepository;
        private readonly IFileStorage<SaveFileCallbackContext> _fileStorage;
        private readonly IFilesImplementationSettings _settings;
        private readonly IFileIO _fileIO;
        private readonly IAbandonedUploadChecker _abandonedUploadChecker;
        private readonly IUploadCallbackSender _callbackSender;

        /// <summary>
        /// Starts as NullLogger so logging calls never need a null check; the Logger property
        /// replaces it, and each UploadFinish passes the current logger into RetryingGetFile.
        /// </summary>
        private ILogger _logger = NullLogger.Instance;


        #endregion

        /// <summary>
        /// Only stores its dependencies; none is checked for null, so a missing one fails at its
        /// first use.
        /// </summary>
        public FilesImplementation(
            IFilesImplementationSettings settings, 
            IFileRepository fileRepository, 
            IFileIO fileIO, 
            IFileStorage<SaveFileCallbackContext> fileStorage,
            IAbandonedUploadChecker abandonedUploadChecker,
            IUploadCallbackSender callbackSender)
        {
            _fileRepository = fileRepository;
            _fileStorage = fileStorage;
            _settings = settings;
            _fileIO = fileIO;
            _abandonedUploadChecker = abandonedUploadChecker;
            _callbackSender = callbackSender;
        }

        #region IFiles

        /// <summary>
        /// The logger instance for this class. If no logger is set, a Null Logger instance will be used and all log messages discarded
        /// </summary>
        public ILogger Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        /// <summary>
        /// UploadStart tells the service that an upload is being initiated. This is assumed to be
        /// the first in a series of method invocations. UploadStart will provide an uploadId to be
        /// used in subsequent UploadChunk and UploadFinish calls.
        /// </summary>
        /// <param name="applicationId">The applicationId of the app for which the file is being uploaded</param>
        /// <param name="scopingId">The scopingId within the app for which the file is being uploaded.</param>
        /// <param name="contentLength">Expected size of the file being uploaded</param>
        /// <param name="attributes">The dictionary of name-value attributes to tag this file with</param>
        /// <param name="finishedCallbackUrl">An optional URL to be called once the upload has successfully completed.</param>
        /// <returns>Reference to the uploaded file</returns>
        public string UploadStart(string applicationId, string scopingId, long contentLength, Dictionary<string, object> attributes, string finishedCallbackUrl)
        {
            var fileBeingUploaded = _CreateFileForUpload(applicationId, scopingId, contentLength, attributes, finishedCallbackUrl);
            return fileBeingUploaded.Id;
        }

        /// <summary>
        /// UploadChunk provides a byte[] of content to be added to the file referred to by the 
        /// uploadId. Zero or more UploadChunk calls may be made. UploadChunk calls are only valid
        /// when bounded before by a successful call to UploadStart. All UploadChunk calls must occur
        /// before a call to UploadFinish.
        /// </summary>
        /// <param name="uploadId">unique id of the file to upload</param>
        /// <param name="chunkStream">stream of bytes to write to the file.</param>
        [SoapFaultExceptionHandling(Exception = typeof(FileTooLargeException), Fault = typeof(FileTooLargeFault))]
        public void UploadChunk(string uploadId, Stream chunkStream)
        {
            Repository.File fileBeingUploaded = _GetFileFromId(uploadId);
            // Bytes still allowed for this upload; Math.Max keeps the limit at zero rather than
            // negative if BytesUploaded ever exceeds Size. Example: Size 100000 with 60000 already
            // uploaded gives 40000, so a 50000-byte chunk is rejected while a 40000-byte chunk
            // completes the file exactly.
            var remainingBytes = Math.Max(0L, fileBeingUploaded.Size - fileBeingUploaded.BytesUploaded);
            var bytesRead = _StoreChunkToDisk(uploadId, chunkStream, remainingBytes);
            // Runs only after the whole chunk is on disk; a rejected chunk throws before this, so
            // BytesUploaded is not advanced for it.
            _UpdateFile(fileBeingUploaded, bytesRead);
        }

        /// <summary>
        /// UploadFinish is the method invoked to indicate a successful file upload. The service 
        /// will read the uploaded file and copy it to its master location.
        /// </summary>
        /// <param name="uploadId">uniqueId of the uploaded file.</param>
        [SoapFaultExceptionHandling(Exception = typeof(CorruptFileException), Fault = typeof(CorruptFileFault))]
        public void UploadFinish(string uploadId)
        {
            // RetryingGetFile treats a record as valid only when it exists and Size equals
            // BytesUploaded; when that never holds, GetValueForInvalidData hands back the last
            // record read, which may be null or short, hence the checks below.
            var retrying = new RetryingGetFile(uploadId, _fileRepository, Logger);
            var fileBeingUploaded = retrying.RetrieveData();
                
            if (fileBeingUploaded == null)
            {
                throw new NotFoundException("File not found: id=" + uploadId);
            }

            // Only an upload still in Uploading can be finished, so a second UploadFinish for the
            // same id, after the first set Processing, fails here instead of starting another
            // save.
            if (fileBeingUploaded.UploadStatus != UploadStatus.Uploading)
            {
                var message = string.Format("Expected uploadStatus of Uploading, but got {0} for file {1}",
                    fileBeingUploaded.UploadStatus, uploadId);
                throw new FilesException(message);
            }
            // Checked again because the retrieval can return a record whose count is still short;
            // a mismatch is reported as a corrupt file rather than saved.
            if (fileBeingUploaded.Size != fileBeingUploaded.BytesUploaded)
            {
                var message = string.Format("TotalBytes uploaded ({0}) does not match expected file size ({1}) for file {2}",
                    fileBeingUploaded.BytesUploaded, fileBeingUploaded.Size, uploadId);
                throw new CorruptFileException(message);
            }
            // Stored before the save starts; from here the abandoned-upload check judges this
            // record by UploadingToS3Timeout instead of the file-manager timeout.
            _SetUploadStatus(fileBeingUploaded, UploadStatus.Processing);

            var fileNameForDiskUpload = _GetUploadPath(fileBeingUploaded.Id);
            // Not closed here because SaveFile returns before the background save reads it; the
            // disk storage's save disposes the stream itself.
            var uploadFileStream = _fileIO.Open(fileNameForDiskUpload, FileMode.Open, FileAccess.Read);

            // The context carries the record and its callback URL, which is unset when none was
            // given at UploadStart, into whichever completion callback runs.
            var callbackContext = new SaveFileCallbackContext(fileBeingUploaded, fileBeingUploaded.AsynchronousUploadFinishCallbackUrl);
            // Returns as soon as the save is queued; the outcome arrives later on another thread
            // through the complete, aborted or error callback.
            _fileStorage.SaveFile(
                uploadFileStream, fileBeingUploaded.Id, 
                new SaveFileCallbackInfo<SaveFileCallbackContext>(callbackContext, _UploadCompleteCallback, _UploadAbortedCallback, _UploadErrorCallback));
        }

        /// <summary>
        /// Upload method used to upload a single file synchronously.
        /// No callbacks will be sent.
        /// </summary>
        /// <param name="message">Object containing the details of the file to upload</param>
        /// <returns></returns>
        [SoapFaultExceptionHandling(Exception = typeof(CorruptFileException), Fault = typeof(CorruptFileFault))]
        [SoapFaultExceptionHandling(Exception = typeof(FileTooLargeException), Fault = typeof(FileTooLargeFault))]
        public SynchronousFileUploadResponseMessage SynchronousUpload(SynchronousFileUploadMessage message)
        {
            // No callback URL is passed, so this record never gets a completion callback; the
            // record exists before any content is written.
            var fileBeingUploaded = _CreateFileForUpload(
                message.ApplicationId, 
                message.ScopingId, 
                message.ContentLength, 
                message.Attributes, 
                null);

            try
            {
                // While the write runs the record is Processing, so if it stays in that state it
                // is later removed as abandoned once UploadingToS3Timeout passes.
                _SetUploadStatus(fileBeingUploaded, UploadStatus.Processing);
                // MaxSynchronousUploadSize caps the bytes read; the disk storage throws
                // FileTooLargeException once the total passes it and removes its partial file
                // first.
                _fileStorage.SynchronousSaveFile(message.Stream, fileBeingUploaded.Id, _settings.MaxSynchronousUploadSize);
                _SetUploadStatus(fileBeingUploaded, UploadStatus.UploadComplete);
            }
            catch (Exception)
            {
                // Something went wrong during the upload or during setting the upload status.
                // Try to cleanup by removing the uploaded file and deleting the entry from the database.
                try
                {
                    // Only FilesException is swallowed here; any other exception from the storage
                    // delete leaves this catch before the record below is removed.
                    _fileStorage.DeleteFile(fileBeingUploaded.Id);
                }
                catch (FilesException)
                {
                    // No matter what, we're going to delete the record from the database because
                    // upload in SynchronousSaveFile has already failed.
                    // Swallow exceptions. We only try do delete the file because we want to avoid unused files
                    // lying around on disk. Failure to delete doesn't make the main service operation fail.
                }
                // Removing the record keeps a failed upload from staying listed in Processing; the
                // bare throw then rethrows the original exception with its stack trace.
                _fileRepository.DeleteFile(fileBeingUploaded);
                throw;
            }

            return new SynchronousFileUploadResponseMessage { FileId = fileBeingUploaded.Id };
        }

        /// <summary>
        /// Gets the contents of the file with the requested file id, 
        /// As well as the file's stream length. Caller is responsible for closing the output stream.
        /// </summary>
        /// <param name="fileId">Id of the file to retrieve.</param>
        /// <returns>FileDownloadMessageStream containing metadata about the file and a readable stream.</returns>
        [SoapFaultExceptionHandling(Exception = typeof(NotFoundException), Fault = typeof(NotFoundFault))]
        public FileDownloadMessageStream GetFileContents(string fileId)
        {
            // The record is read first so an unknown id fails with NotFoundException before
            // storage is touched; it also supplies the size and attributes returned.
            var file = _fileRepository.GetFileById(fileId);
            if (file == null)
            {
                var message = string.Format("Could not find file with fileId={0}", fileId);
                throw new NotFoundException(message);
            }

            // The stream is opened but never closed here; StreamLength comes from the record's
            // Size, not from the stream.
            var fileStream = _fileStorage.GetFileContents(fileId);
            return new FileDownloadMessageStream
                {
                    FileId = fileId, 
                    StreamLength = file.Size, 
                    Stream = fileStream,
                    Attributes = file.Attributes
                };
        }

        /// <summary>
        /// Removes the uploaded file with the specific identifier from the data store completely. 
        /// Subsequent calls to retrieve the file will fail.
        /// </summary>
        /// <param name="uploadId">Unique id of the file to abort uploading.</param>
        [SoapFaultExceptionHandling(Exception = typeof(NotFoundException), Fault = typeof(NotFoundFault))]
        public void AbortUpload(string uploadId)
        {
            Repository.File fileBeingUploaded = _GetFileFromId(uploadId);
            if (fileBeingUploaded == null)
            {
                throw new NotFoundException("Could not find file with id: " + uploadId);
            }
            // A finished upload is left untouched, record and stored content included, so
            // AbortUpload never removes a completed file.
            if (fileBeingUploaded.UploadStatus == UploadStatus.UploadComplete)
            {
                // We already finished uploading - there's nothing to do.
                return;
            }
            // A save in progress deletes the temporary file in its abort callback.
            if (!_fileStorage.AbortSave(uploadId))
            {
                // AbortSave returns false when no background save is registered for this id, as
                // during the chunk phase or after a save has ended, so the temporary file is
                // deleted directly.
                _fileIO.DeleteFile(_GetUploadPath(uploadId));
            }
            _fileRepository.DeleteFile(fileBeingUploaded);
        }

        [SoapFaultExceptionHandling(Exception = typeof(NotFoundException), Fault = typeof(NotFoundFault))]
        public FileElement GetFileById(string id)
        {
            var fileBeingUploaded = _GetFileFromId(id);
            return _ConvertFileToFileElement(fileBeingUploaded);
        }

        [SoapFaultExceptionHandling(Exception = typeof(NotFoundException), Fault = typeof(NotFoundFault))]
        public void DeleteFile(string id)
        {
            var fileBeingDeleted = _GetFileFromId(id);
            if (fileBeingDeleted == null)
            {
                throw new NotFoundException("Could not find file with id: " + id);
            }
            // The record goes first so the file stops being found before its content is removed;
            // the catch below puts it back if the storage delete fails.
            _fileRepository.DeleteFile(fileBeingDeleted);
            try
            {
                _fileStorage.DeleteFile(id);
            }
            catch (Exception)
            {
                // Something went wrong removing file from disk.
                // Restore the database entry so we don't lose track of the file.
                _fileRepository.RestoreFile(fileBeingDeleted);
                throw;
            }
        }
        [SoapFaultExceptionHandling(Exception = typeof(NotFoundException), Fault = typeof(NotFoundFault))]
        public void UpdateFileAttributes(string fileId, Dictionary<string, object> newAttributeValues)
        {
            var file = _GetFileFromId(fileId);
            if (file == null)
            {
                throw new NotFoundException("Could not find file with id: " + fileId);
            }
            // Merges rather than replaces: matching keys are overwritten and other existing keys
            // kept. Example: {a:1, b:2} with new values {b:3, c:4} becomes {a:1, b:3, c:4}.
            foreach (var keyValuePair in newAttributeValues)
            {
                file.Attributes[keyValuePair.Key] = keyValuePair.Value;
            }
            // One repository update after all attribute changes are applied in memory.
            _fileRepository.UpdateFile(file);
        }

        public IEnumerable<FileElement> GetFilesThatMatchAttributes(string applicationId, string scopingId, IDictionary<string, object> attributeValuesToMatch)
        {
            var files = _fileRepository.GetFilesByAttributes(applicationId, scopingId, attributeValuesToMatch, null);
            // Select is lazy, so records are converted only as the caller enumerates; unfinished
            // uploads are included and show IsUploading true.
            return files.Select(f => _ConvertFileToFileElement(f));
        }

        #endregion

        /// <summary>
        /// Returns null for a null record; IsUploading is true for every status but UploadComplete,
        /// so Processing files also count as uploading.
        /// </summary>
        private static FileElement _ConvertFileToFileElement(Repository.File f)
        {
            if (f == null)
            {
                return null;
            }
            return new FileElement
                {
                    Id = f.Id,
                    Size = f.Size,
                    CreationTime = f.CreationTime,
                    Attributes = f.Attributes,
                    IsUploading = f.UploadStatus != UploadStatus.UploadComplete
                };
        }

        /// <summary>
        /// Runs on the storage's save thread after all content is stored. The temporary file is
        /// removed, the record marked complete, the abandoned check run and the caller's callback
        /// sent last, so the callback only follows a stored status.
        /// </summary>
        private void _UploadCompleteCallback(SaveFileCallbackContext context)
        {
            Logger.Info("UploadComplete called for file " + context.FileBeingSaved.Id);
            var tempUploadPath = _GetUploadPath(context.FileBeingSaved.Id);
            _fileIO.DeleteFile(tempUploadPath);

            // Reloads by id instead of writing back the copy held in the context since
            // UploadFinish; throws NotFoundException if the record was deleted meanwhile.
            var currentDataBaseVersion = _GetFileFromId(context.FileBeingSaved.Id);
            _SetUploadStatus(currentDataBaseVersion, UploadStatus.UploadComplete);
            // Each completed upload triggers the abandoned-upload cleanup; the checker itself
            // limits how often a pass really runs.
            _abandonedUploadChecker.DeleteAbandonedVersions(_fileRepository, _fileStorage);
            _callbackSender.MakeCallback(context, UploadFinishResult.Success);
        }

        /// <summary>
        /// Runs after AbortSave makes the background save stop; removes the temporary file and the
        /// record, then reports Aborted to the caller.
        /// </summary>
        private void _UploadAbortedCallback(SaveFileCallbackContext context)
        {
            Logger.Info("UploadAbort called for file " + context.FileBeingSaved.Id);
            _DeleteFile(context.FileBeingSaved);
            _callbackSender.MakeCallback(context, UploadFinishResult.Aborted);
        }

        /// <summary>
        /// Removes the temporary file and record so a failed save leaves no record stuck in
        /// Processing, then reports Error to the caller.
        /// </summary>
        private void _UploadErrorCallback(SaveFileCallbackContext context, Exception e)
        {
            Logger.Info("UploadError called for file " + context.FileBeingSaved.Id);
            _DeleteFile(context.FileBeingSaved);
            _callbackSender.MakeCallback(context, UploadFinishResult.Error);
        }

        /// <summary>
        /// Removes only the temporary upload file and the record; content already written to
        /// storage is not touched here.
        /// </summary>
        private void _DeleteFile(Repository.File file)
        {
            _fileIO.DeleteFile(_GetUploadPath(file.Id));
            _fileRepository.DeleteFile(file);
        }

        /// <summary>
        /// Changes the passed object in place and persists the whole record, so other unsaved
        /// changes on it are written too.
        /// </summary>
        private void _SetUploadStatus(Repository.File file, UploadStatus status)
        {
            file.UploadStatus = status;
            _fileRepository.UpdateFile(file);
        }

        /// <summary>
        /// Builds a record in Uploading state whose Size is the expected length; the attributes
        /// dictionary is stored as given.
        /// </summary>
        private Repository.File _CreateFileForUpload(string applicationId, string scopingId, long length, 
            IDictionary<string, object> attributes, string finishedCallbackUrl)
        {
            var file = new Repository.File
            {
                ApplicationId = applicationId, 
                ScopingId = scopingId,
                Attributes = attributes,
                CreationTime = DateTime.UtcNow,
                LastUploadTime = DateTime.UtcNow,
                Size = length,
                UploadStatus = UploadStatus.Uploading,
            };

            // Null and empty alike leave the URL unset; the abandoned-upload check sends its
            // Aborted callback only for records with a URL.
            if (!String.IsNullOrEmpty(finishedCallbackUrl))
            {
                file.AsynchronousUploadFinishCallbackUrl = finishedCallbackUrl;
            }
            // The record is persisted before its Id is returned to the caller as the upload or
            // file id.
            _fileRepository.CreateFile(file);
            return file;
        }
        
        /// <summary>
        /// Refreshing LastUploadTime on every chunk keeps an active upload from passing
        /// UploadingToFileManagerTimeout and being removed as abandoned.
        /// </summary>
        private void _UpdateFile(Repository.File file, int bytesRead)
        {
            file.BytesUploaded += bytesRead;
            file.LastUploadTime = DateTime.UtcNow;
            _fileRepository.UpdateFile(file);
        }


        /// <summary>
        /// Same as the three-argument form with no practical byte limit.
        /// </summary>
        private int _StoreChunkToDisk(string uploadId, Stream chunkStream)
        {
            return _StoreChunkToDisk(uploadId, chunkStream, long.MaxValue);
        }

        /// <summary>
        /// Appends chunkStream to the upload's temporary file and returns the bytes written;
        /// OpenOrCreate lets the first chunk create the file.
        /// </summary>
        private int _StoreChunkToDisk(string uploadId, Stream chunkStream, long maxBytes)
        {
            var fileNameForDiskUpload = _GetUploadPath(uploadId);                
            using (Stream diskVersionStream = _fileIO.Open(fileNameForDiskUpload, FileMode.OpenOrCreate, FileAccess.Write))
            {
                // Appends; a rejected chunk is cut off again, so the file keeps only counted bytes.
                var lengthBefore = diskVersionStream.Seek(0, SeekOrigin.End);
                var numberOfBytesRead = 0;
                int numberOfBytesJustRead;
                // 32 KB per read; Read may return fewer bytes, and the loop ends on the zero-byte
                // read at end of stream.
                var bytes = new byte[32768];

                do
                {
                    numberOfBytesJustRead = chunkStream.Read(bytes, 0, 32768);
                    // The sum is taken as long so it cannot overflow, and it is checked before the
                    // write. Example: maxBytes 40000 with two reads of 32768 gives 65536 on the
                    // second, so the file is cut back to lengthBefore, dropping the first 32768
                    // bytes too.
                    if ((long)numberOfBytesRead + numberOfBytesJustRead > maxBytes)
                    {
                        diskVersionStream.SetLength(lengthBefore);
                        throw new FileTooLargeException("Chunk exceeds the expected file size for file " + uploadId);
                    }
                    diskVersionStream.Write(bytes, 0, numberOfBytesJustRead);
                    numberOfBytesRead += numberOfBytesJustRead;
                } while (numberOfBytesJustRead > 0);
                // Counts only this chunk's bytes; an empty stream returns zero and leaves the file
                // unchanged.
                return numberOfBytesRead;
            }
        }
        
        /// <summary>
        /// Never returns null; an unknown id throws NotFoundException.
        /// </summary>
        private Repository.File _GetFileFromId(string uploadId)
        {
            var fileBeingUploaded = _fileRepository.GetFileById(uploadId);

            if (fileBeingUploaded == null)
            {
                throw new NotFoundException("File not found: id=" + uploadId);
            }
            return fileBeingUploaded;
        }
        
        /// <summary>
        /// Creates the temp directory on demand and names the file by the id alone. Example:
        /// TempPath "tmp" and id "abc" give "tmp\abc", so each upload has exactly one temporary
        /// file.
        /// </summary>
        private string _GetUploadPath(string versionId)
        {
            string uploadPath = _TempUploadPath;
            if (!Directory.Exists(uploadPath))
            {
                Directory.CreateDirectory(uploadPath);
            }
            uploadPath = Path.Combine(uploadPath, versionId);
            return uploadPath;
        }

        /// <summary>
        /// Read from settings on every call, so a changed TempPath applies to later uploads.
        /// </summary>
        private string _TempUploadPath
        {
            get { return _settings.TempPath; }
        }

        /// <summary>
        /// Supplies the retrieval steps that RetryingDataRetrieverTemplate runs for UploadFinish.
        /// </summary>
        private class RetryingGetFile : RetryingDataRetrieverTemplate<Repository.File>
        {
            private readonly string _uploadId;
            private readonly IFileRepository _fileRepository;
            private Repository.File _lastRetrievedFile;
            private readonly ILogger _logger;

            public RetryingGetFile(string uploadId, IFileRepository fileRepository, ILogger logger)
                : base(logger)
            {
                _uploadId = uploadId;
                _fileRepository = fileRepository;
                _logger = logger;
            }
            /// <summary>
            /// Remembers each read so GetValueForInvalidData can log and return it.
            /// </summary>
            public override Repository.File GetData()
            {
                _lastRetrievedFile = _fileRepository.GetFileById(_uploadId);
                return _lastRetrievedFile;
            }

            /// <summary>
            /// A record whose BytesUploaded still differs from Size counts as invalid just like a
            /// missing one.
            /// </summary>
            public override bool IsDataValid(Repository.File data)
            {
                return data != null && data.Size == data.BytesUploaded;
            }

            /// <summary>
            /// Logs the last state seen and returns it unchanged, possibly null or short, leaving
            /// the decision to UploadFinish.
            /// </summary>
            public override Repository.File GetValueForInvalidData()
            {
                if (_lastRetrievedFile == null)
                {
                    _logger.WarnFormat("Failed to retrieve file matching id {0}.  lastItem=<null>", _uploadId);
                }
                else
                {
                    _logger.WarnFormat("Failed to retrieve item matching id {0} file.Size={1} file.BytesUploaded={2}",
                                       _uploadId, _lastRetrievedFile.Size, _lastRetrievedFile.BytesUploaded);
                }
                return _lastRetrievedFile;
            }
        }
    }
}
