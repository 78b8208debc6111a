/*
 * Removes upload records that stopped making progress, together with their stored content. A
 * non-blocking mutex lets only one caller run a pass, and a time stamp limits passes to one per
 * AbandonedUploadCheckFrequency. A pass removes Uploading records idle longer than the
 * file-manager timeout and Processing records idle longer than the S3 timeout, sending an Aborted
 * callback where a URL is set. Failures are logged and never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Social.Services.Files.ServiceContracts;
using Castle.Core.Logging;
using File = Autodesk.Social.Services.Files.Repository.File;
using IFileRepository = Autodesk.Social.Services.Files.Repository.IFileRepository;
using UploadStatus = Autodesk.Social.Services.Files.Repository.UploadStatus;


namespace Autodesk.Social.Services.Files.Internals
{
    /// <summary>
    /// Each time an upload is completed, this implementation will check for other versions in the database
    /// that are in an "Uploading" state but were last updated sometime ago. Those versions are deleted.
    /// </summary>
    class AbandonedUploadChecker : IAbandonedUploadChecker
    {
        #region Privates

        readonly IUploadCallbackSender _callbackSender;
        readonly IAbandonedUploadSettings _settings;
        /// <summary>
        /// Created unowned; it is owned by the thread that acquires it and must be released on that
        /// same thread.
        /// </summary>
        readonly Mutex _abandonmentCheckLock = new Mutex(false);
        ILogger _logger = NullLogger.Instance;
        /// <summary>
        /// Starts at MinValue so the first call always runs a pass.
        /// </summary>
        DateTime _lastAbandonmentCheck = DateTime.MinValue;

        #endregion

        public AbandonedUploadChecker(IAbandonedUploadSettings settings, IUploadCallbackSender callbackSender)
        {
            _settings = settings;
            _callbackSender = callbackSender;
        }
            
        #region IAbandonedUploadChecker

        /// <summary>
        /// The logger instance for this class. If no logger is set, a Null Logger instance will be used and all log messages discarded
        /// </summary>
        public ILogger Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        public void DeleteAbandonedVersions(IFileRepository fileRepository, IFileStorage<SaveFileCallbackContext> fileStorage)
        {
            // WaitOne(0) returns at once, so a caller that finds a pass running skips the check
            // instead of waiting; the returns below still pass through finally.
            if (!_abandonmentCheckLock.WaitOne(0))
            {
                // If we can't get the lock, another thread is already checking.
                return;
            }
            try
            {
                // Example: frequency 300 s with the last pass 120 s ago skips this call; at 300 s
                // or more the pass runs.
                if (DateTime.Now.Subtract(_lastAbandonmentCheck) < _settings.AbandonedUploadCheckFrequency)
                {
                    return;
                }
                // Only a check that runs restarts the interval.
                _lastAbandonmentCheck = DateTime.Now;
                Logger.Info("Running check for abandoned versions");
                _DeleteAbandonedVersions(fileRepository, fileStorage);
            }
            catch (Exception e)
            {
                Logger.Error("Error while checking for abandoned versions: " + e);
                // Swallow - we don't want this failure to propagate up to the caller.
            }
            finally
            {
                _abandonmentCheckLock.ReleaseMutex();
            }
        }

        private void _DeleteAbandonedVersions(IFileRepository repository, IFileStorage<SaveFileCallbackContext> fileStorage)
        {
            var uploadingFiles = repository.FilesByUploadStatus(UploadStatus.Uploading);
           
            // Where is lazy, so the cutoff is computed per record while _DeleteVersions
            // enumerates, against LastUploadTime stored in UTC. Example: timeout 30 minutes at
            // 12:00 UTC removes records last updated before 11:30.
            var abandonedFiles = uploadingFiles.Where(f => 
                f.LastUploadTime < DateTime.UtcNow.Subtract(_settings.UploadingToFileManagerTimeout)
            );

            _DeleteVersions(repository, fileStorage, abandonedFiles, "timedout uploading to fileManager");

            // Processing records are judged by the separate S3 timeout.
            uploadingFiles = repository.FilesByUploadStatus(UploadStatus.Processing);

            abandonedFiles = uploadingFiles.Where(f =>
                f.LastUploadTime < DateTime.UtcNow.Subtract(_settings.UploadingToS3Timeout)
            );

            _DeleteVersions(repository, fileStorage, abandonedFiles, "timedout uploading to S3");
        }

        private void _DeleteVersions(IFileRepository repository, IFileStorage<SaveFileCallbackContext> fileStorage, IEnumerable<File> abandonedFiles, string reason)
        {
            foreach (var abandonedVersion in abandonedFiles)
            {
                Logger.InfoFormat("Deleting abandoned fileId={0} because {1}.  LastUploadTime={2}",
                    abandonedVersion.Id, reason, abandonedVersion.LastUploadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // The record is removed before the callback and storage delete; a storage failure
                // is only logged so the loop continues, while a repository failure ends the pass
                // and is logged by DeleteAbandonedVersions.
                repository.DeleteFile(abandonedVersion);
                if (!string.IsNullOrEmpty(abandonedVersion.AsynchronousUploadFinishCallbackUrl))
                {
                    var callbackContext = new SaveFileCallbackContext(abandonedVersion, 
                        abandonedVersion.AsynchronousUploadFinishCallbackUrl);
                    _callbackSender.MakeCallback(callbackContext, UploadFinishResult.Aborted);
                }
                try
                {
                    fileStorage.DeleteFile(abandonedVersion.Id);
                }
                catch (Exception e)
                {
                    Logger.WarnFormat("Error occurred trying to delete file {0} from storage: {1}", abandonedVersion.Id, e);
                }
            }
        }
        #endregion
    }
}
