/*
 * Turns the seconds values of the S3Storage element in the FilesConfiguration section into the
 * abandoned-upload check's TimeSpans.
 */
using System;
using System.Configuration;
using Autodesk.Social.Services.Files.Configuration;


namespace Autodesk.Social.Services.Files.Internals
{
    class AbandonedUploadSettings : IAbandonedUploadSettings
    {
        #region IAbandonedUploadSettings
        public TimeSpan AbandonedUploadCheckFrequency
        {
            // Configuration is reread on every access; the value goes into the seconds argument,
            // so 90 gives one minute thirty seconds.
            get { return new TimeSpan(0, 0, S3Config.AbandonedUploadCheckFrequencySeconds); }
        }

        public TimeSpan UploadingToFileManagerTimeout
        {
            get { return new TimeSpan(0, 0, S3Config.UploadingToFileManagerTimeoutSeconds); }
        }

        public TimeSpan UploadingToS3Timeout
        {
            get { return new TimeSpan(0, 0, S3Config.UploadingToS3TimeoutSeconds); }
        }

        protected virtual S3StorageElement S3Config
        {
            get
            {
                // A missing element fails with FilesException at the first property read, not at
                // construction.
                if (FilesConfig.S3Storage.ElementInformation.IsPresent)
                {
                    return FilesConfig.S3Storage;
                }
                throw new FilesException("Trying to use S3 but S3Storage settings are not in Files.config");
            }
        }

        protected virtual FilesConfiguration FilesConfig
        {
            get { return (FilesConfiguration) ConfigurationManager.GetSection("FilesConfiguration"); }
        }


        #endregion
    }
}
