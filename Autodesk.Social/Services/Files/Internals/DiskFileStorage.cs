/*
 * Stores file contents as files named by id under the configured storage path. SaveFile registers
 * an abort event per name and copies the stream on a thread-pool thread, then reports through the
 * complete, abort or error callback; SynchronousSaveFile copies on the caller's thread with a size
 * limit and no callbacks. Both use _SaveFile, which copies in 1 MB reads, checks the abort event
 * before each read, deletes its output on abort or oversize, and logs read timings. AbortSave
 * signals a registered save, and the thread procedure removes its own registration when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autodesk.Social.Core.Files;
using Castle.Core.Logging;
using FileMode = System.IO.FileMode;
using FileNotFoundException = System.IO.FileNotFoundException;


namespace Autodesk.Social.Services.Files.Internals
{
    class DiskFileStorage<TCallbackContext> : IFileStorage<TCallbackContext>
        where TCallbackContext : IComparable
    {
        #region Privates

        private readonly IDiskFileStorageSettings _settings;
        private readonly IFileIO _fileIO;
        /// <summary>
        /// Maps a file name to the abort event of its pending save; every access locks the
        /// dictionary itself, and an entry lives from SaveFile until the save ends or AbortSave
        /// takes it.
        /// </summary>
        private readonly IDictionary<string, ManualResetEvent> _saveAbortEvents = new Dictionary<string, ManualResetEvent>();
        private ILogger _logger = NullLogger.Instance;

        #endregion

        public DiskFileStorage(IDiskFileStorageSettings settings, IFileIO fileIO)
        {
            _settings = settings;
            _fileIO = fileIO;
        }

        #region IFileStorage

        /// <summary>
        /// The logger instance for this class. If no logger is set, a Null Logger instance will be used and all log messages discarded
        /// </summary>
        public ILogger Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        /// <summary>
        /// Add throws ArgumentException while a save under the same name is still registered,
        /// before anything is queued; registering first lets AbortSave find the save as soon as
        /// this returns.
        /// </summary>
        public void SaveFile(Stream streamToSave, string fileNameToSaveAs, SaveFileCallbackInfo<TCallbackContext> callbackInfo)
        {
            var workItem = new WorkItem(streamToSave, fileNameToSaveAs, callbackInfo);
            lock (_saveAbortEvents)
            {
                _saveAbortEvents.Add(fileNameToSaveAs, workItem.AbortUploadEvent);
            }
            ThreadPool.QueueUserWorkItem(_SaveVersionThreadProc, workItem);
        }

        /// <summary>
        /// Runs on the caller's thread with no abort event and no callbacks; exceptions reach the
        /// caller directly.
        /// </summary>
        public void SynchronousSaveFile(Stream streamToSave, string fileNameToSaveAs, long maxInputStreamSize)
        {
            _SaveFile(fileNameToSaveAs, streamToSave, maxInputStreamSize, null, null);
        }

        /// <summary>
        /// Attempts to abort a save operation that started with the SaveFile call and is on a different thread.
        /// </summary>
        /// <param name="fileNameToSaveAs">fileName that was referenced when the file was being saved</param>
        /// <returns>boolean indicating if the file being saved was successfully aborted</returns>
        public bool AbortSave(string fileNameToSaveAs)
        {
            ManualResetEvent abortEvent = null;
            lock (_saveAbortEvents)
            {
                if (_saveAbortEvents.TryGetValue(fileNameToSaveAs, out abortEvent))
                {
                    _saveAbortEvents.Remove(fileNameToSaveAs);
                }
            }
            // The event is set outside the lock; true only means a registered save was signaled,
            // and the save stops at its next check before a read.
            if (abortEvent != null)
            {
                abortEvent.Set();
                return true;
            }

            return false;
        }



        public Stream GetFileContents(string fileName)
        {
            try
            {
                // The caller owns the returned stream; FileNotFoundException becomes
                // NotFoundException and any other failure is wrapped in FilesException.
                var fileNameToRetrieve = Path.Combine(_settings.StoragePath, fileName);
                return _fileIO.Open(fileNameToRetrieve, FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException e)
            {
                throw new NotFoundException("Could not find file " + fileName, e);
            }
            catch (Exception e)
            {
                throw new FilesException("Error retrieving file: " + fileName, e);
            }
        }

        public void DeleteFile(string fileName)
        {
            var filePath = Path.Combine(_settings.StoragePath, fileName);
            try
            {
                // DirectoryNotFoundException becomes NotFoundException; other failures are wrapped
                // in FilesException.
                _fileIO.DeleteFile(filePath);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new NotFoundException("Could not find file " + fileName, e);
            }
            catch (Exception e)
            {
                throw new FilesException("Error deleting file: " + fileName, e);
            }
        }
        #endregion

        /// <summary>
        /// Thread-pool entry for SaveFile. The complete callback runs only when _SaveFile returns
        /// true; false means the abort callback already ran. Any exception, including one from the
        /// complete callback, goes to the error callback.
        /// </summary>
        protected void _SaveVersionThreadProc(object workItemInfo)
        {
            Logger.Debug("starting saveVersion thread");
            var workItem = (WorkItem) workItemInfo;
            try
            {
                Stream streamToSave = workItem.StreamToSave;
                string fileNameToSaveAs = workItem.FileNameToSaveAs;
                WaitHandle abortFileEvent = workItem.AbortUploadEvent;
                SaveFileCallbackInfo<TCallbackContext> callbackInfo = workItem.CallbackInfo;
                if (_SaveFile(fileNameToSaveAs, streamToSave, -1, abortFileEvent, callbackInfo))
                {
                    workItem.CallbackInfo.UploadCompleteCallback(workItem.CallbackInfo.CallbackContext);
                }
            }
            catch (Exception e)
            {
                workItem.CallbackInfo.ErrorCallback(workItem.CallbackInfo.CallbackContext, e);
            }
            finally
            {
                // A finished save can no longer be aborted; its name may be saved again.
                lock (_saveAbortEvents)
                {
                    // Removing the key-value pair through ICollection removes the entry only if it
                    // still holds this save's event, so an entry already taken by AbortSave or one
                    // for a newer save is left alone.
                    _saveAbortEvents.Remove(new KeyValuePair<string, ManualResetEvent>(workItem.FileNameToSaveAs, workItem.AbortUploadEvent));
                }
            }
        }

        /// <summary>
        /// Formats days.hours.minutes.seconds.milliseconds; 1 day 2 h 3 min 4 s 5 ms gives
        /// "1.2.3.4.5".
        /// </summary>
        private static string ShowTimeSpanProperties(TimeSpan interval)
        {
            return interval.Days.ToString() + "." + interval.Hours.ToString() + "." + interval.Minutes.ToString() + "."
                + interval.Seconds.ToString() + "." + interval.Milliseconds.ToString();
        }

        /// <summary>
        /// Copies the stream to StoragePath combined with the file name, replacing any existing
        /// file; returns true when the copy completes and false on abort, after running the abort
        /// callback.
        /// </summary>
        private bool _SaveFile(string fileNameToSaveAs, Stream streamToSave, long maxInputStreamSize, WaitHandle abortUploadEvent, SaveFileCallbackInfo<TCallbackContext> callbackInfo)
        {
            Logger.Info("Entered DiskFileStorage._SaveFile");
            //Create the path if the path doesn't already exist.
            Directory.CreateDirectory(_settings.StoragePath);

            //create the file on disk and open it to file, then write the stream to that file.
            var diskFileName = Path.Combine(_settings.StoragePath, fileNameToSaveAs);

            // All of the vars below this comment are for timing diagnostics logging
            var minBytesReadInLoopTicks = Int64.MaxValue;
            var maxBytesReadInLoopTicks = Int64.MinValue;
            Int64 bytesReadTimeSpanTicksForMinBytesRead = Int64.MaxValue;
            Int64 bytesReadTimeSpanTickForMaxBytesRead = Int64.MinValue;
            Int64 totalBytesRead = 0;
            // Starts at 2 MB, above the 1 MB buffer, so the first non-empty read always lowers it.
            var leastBytesReadOnALoop = 2*1024*1024;
            Int64 maxBytesReadInALoop = 0;
            Int64 minBytesPerRead = 0;
            Int64 maxBytesPerRead = 0;
            Int64 loopCount = 0;

            try
            {
                using (streamToSave)
                {
                    // FileMode.Create truncates an existing file, so a repeated save rewrites the
                    // content instead of appending.
                    using (Stream outputFileStream = _fileIO.Open(diskFileName, FileMode.Create, FileAccess.Write))
                    {
                        Logger.InfoFormat("Opened file to write at path: {0}", diskFileName);
                        const int bufferSize = 1024 * 1024; // 1MB arbitrarily chosen. there might be a better size
                        var fileData = new byte[bufferSize];
                        int numBytesRead;
                        do
                        {
                            var readStartTime = DateTime.Now;
                            loopCount++;

                            // Check to see if we should quit saving the file
                            if (abortUploadEvent != null && abortUploadEvent.WaitOne(0))
                            {
                                // Closed first, so the abort callback can delete the file it reads from.
                                streamToSave.Close();
                                // callbackInfo is non-null whenever an abort event is, because
                                // only the SaveFile path passes one.
                                callbackInfo.AbortCallback(callbackInfo.CallbackContext);
                                outputFileStream.Close();
                                _fileIO.DeleteFile(diskFileName);
                                return false;
                            }

                            numBytesRead = streamToSave.Read(fileData, 0, fileData.Length);

                            totalBytesRead += numBytesRead;
                            // Zero or negative disables the limit, as with the -1 from the
                            // background path. The check runs before the write, so at most the
                            // limit reaches disk; with a 5 MB limit and 1 MB reads, the sixth read
                            // totals 6 MB and throws.
                            if (maxInputStreamSize > 0 && totalBytesRead > maxInputStreamSize)
                            {
                                throw new FileTooLargeException("File being saved was larger than the maximum allowed: " + maxInputStreamSize);
                            }

                            if (numBytesRead > 0)
                            {
                                outputFileStream.Write(fileData, 0, numBytesRead);
                            }

                            var readEndTime = DateTime.Now;
                            var timeSpanForBytesRead = (readEndTime.Ticks - readStartTime.Ticks);

                            // Statistics skip the final zero-byte read that ends the loop.
                            if (numBytesRead > 0)
                            {
                                if (timeSpanForBytesRead < minBytesReadInLoopTicks)
                                {
                                    minBytesReadInLoopTicks = timeSpanForBytesRead;
                                    minBytesPerRead = numBytesRead;
                                }
                                if (timeSpanForBytesRead > maxBytesReadInLoopTicks)
                                {
                                    maxBytesReadInLoopTicks = timeSpanForBytesRead;
                                    maxBytesPerRead = numBytesRead;
                                }

                                if (numBytesRead < leastBytesReadOnALoop)
                                {
                                    leastBytesReadOnALoop = numBytesRead;
                                    bytesReadTimeSpanTicksForMinBytesRead = timeSpanForBytesRead;
                                }

                                if (numBytesRead > maxBytesReadInALoop)
                                {
                                    maxBytesReadInALoop = numBytesRead;
                                    bytesReadTimeSpanTickForMaxBytesRead = timeSpanForBytesRead;
                                }
                            }
                        } while (numBytesRead > 0);
                    }
                }
            }
            catch (FileTooLargeException)
            {
                // By now the using blocks have closed both streams, so the partial output can be
                // deleted before the exception is rethrown.
                _fileIO.DeleteFile(diskFileName);
                throw;
            }
            // loopCount is at least 1 here, so the average cannot divide by zero.
            Logger.InfoFormat("Returning from DiskFileStorage._SaveFile. " +
                "totalBytesRead = {0}, loopCount = {1}, Avg per read = {2}, Min bytes read = {3}, Max bytes read = {4}, " +
                "Time spent for min bytes read = {5}, Time spent for max bytes read = {6}, " +
                "Min loop time = {7}, Max loop time = {8}, Bytes read for fastest loop = {9}, Bytes read for slowest loop = {10}",
                totalBytesRead.ToString(),
                loopCount.ToString(),
                (totalBytesRead / loopCount).ToString(),
                leastBytesReadOnALoop.ToString(),
                maxBytesReadInALoop.ToString(),
                bytesReadTimeSpanTicksForMinBytesRead.ToString(),
                bytesReadTimeSpanTickForMaxBytesRead.ToString(),
                minBytesReadInLoopTicks.ToString(),
                maxBytesReadInLoopTicks.ToString(),
                minBytesPerRead.ToString(),
                maxBytesPerRead.ToString()
                );
             
            return true;
        }

        #region Internal Classes
        /// <summary>
        /// Bundles one background save's stream, target name and callbacks with its own unset abort
        /// event.
        /// </summary>
        protected class WorkItem
        {
            public WorkItem(Stream streamToSave, string fileNameToSaveAs, SaveFileCallbackInfo<TCallbackContext> callbackInfo)
            {
                StreamToSave = streamToSave;
                FileNameToSaveAs = fileNameToSaveAs;
                CallbackInfo = callbackInfo;
                AbortUploadEvent = new ManualResetEvent(false);
            }

            public Stream StreamToSave { get; private set; }

            public string FileNameToSaveAs { get; private set; }

            public SaveFileCallbackInfo<TCallbackContext> CallbackInfo { get; private set; }

            public ManualResetEvent AbortUploadEvent { get; private set; }

        }
        #endregion
    }
}
