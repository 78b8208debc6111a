using System;

namespace Autodesk.Social.Services.Files.Internals
{
    internal partial interface IAbandonedUploadSettings
    {
        /// <summary>
        /// Interval between runs of the abandoned upload check.
        /// </summary>
        TimeSpan AbandonedUploadCheckFrequency { get; }

        // how long we should wait in the Uploading state before assuming the upload was abandoned
        TimeSpan UploadingToFileManagerTimeout { get; }

        /// <summary>
        /// Same idea as the timeout above, for the later stage of saving to S3.
        /// </summary>
        TimeSpan UploadingToS3Timeout { get; }
    }
}
