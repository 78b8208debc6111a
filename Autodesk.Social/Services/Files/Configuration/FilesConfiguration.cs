using System.Configuration;

namespace Autodesk.Social.Services.Files.Configuration
{
    /// <summary>
    /// Section read under the name "FilesConfiguration". The four IsRequired attributes must be
    /// present, or loading the section throws ConfigurationErrorsException.
    /// </summary>
    public class FilesConfiguration : ConfigurationSection
    {
        /// <summary>
        /// The name of the database within the document db server.  Files are stored within this database
        /// </summary>
        [ConfigurationProperty("DatabaseName", IsRequired = true)]
        public string DatabaseName
        {
            get { return (string) this["DatabaseName"]; }
        }

        /// <summary>
        /// The type of database being used to save the files.  Used to determine database / database implementation to use
        /// </summary>
        [ConfigurationProperty("DatabaseType", IsRequired = true)]
        public string DatabaseType
        {
            get { return (string) this["DatabaseType"]; }
        }

        /// <summary>
        /// The path, accessible by the web service, to save temporary files.  This can't be a virtual/relative path
        /// and must be an absolute path
        /// </summary>
        [ConfigurationProperty("TempPath", IsRequired = true)]
        public string TempPath
        {
            get { return (string)this["TempPath"]; }
        }

        /// <summary>
        /// The maximum size that you can upload using the SynchronousUpload interface.
        /// Since synchronous uploads send everything in a single call, they are inappropriate
        /// for very large files.  This option lets you choose the size beyond which to expect
        /// chunked uploads.
        /// </summary>
        [ConfigurationProperty("MaxSynchronousUploadSize", IsRequired = true)]
        public long MaxSynchronousUploadSize
        {
            get { return (long)this["MaxSynchronousUploadSize"]; }
        }

        /// <summary>
        /// Configuration when using S3 as a storage backend on the file service.
        /// </summary>
        [ConfigurationProperty("S3Storage", IsRequired = false)]
        public S3StorageElement S3Storage
        {
            // Optional. An absent element still yields an element instance with default values,
            // not null, so ElementInformation.IsPresent tells whether it was configured.
            get { return (S3StorageElement)this["S3Storage"]; }
        }

        /// <summary>
        /// Configuration when using Disk as a storage backend on the file service.
        /// </summary>
        [ConfigurationProperty("DiskStorage", IsRequired = false)]
        public DiskStorageElement DiskStorage
        {
            // Optional, with the same behaviour as S3Storage when the element is absent.
            get { return (DiskStorageElement) this["DiskStorage"]; }
        }
    }

    public class DiskStorageElement: ConfigurationElement
    {
        /// <summary>
        /// Local disk path from which to save committed files.  Files will be streamed
        /// from this location in response to a download request.
        /// </summary>
        [ConfigurationProperty("StoragePath", IsRequired = true)]
        public string StoragePath
        {
            get { return (string) this["StoragePath"]; }
        }
    }

    public class S3StorageElement: ConfigurationElement
    {
        /// <summary>
        /// An encryption key used to encrypt files stored in S3.
        /// </summary>
        [ConfigurationProperty("FileEncryptionKey", IsRequired = true)]
        public string FileEncryptionKey
        {
            get { return (string) this["FileEncryptionKey"];}
        }

        [ConfigurationProperty("S3BucketName")]
        public string S3BucketName
        {
            get { return (string)this["S3BucketName"]; }
        }

        /// <summary>
        /// How many times do we retry to upload a file before we give up
        /// </summary>
        [ConfigurationProperty("S3RetryCount")]
        public int S3RetryCount
        {
            // These int settings declare no default, so an omitted attribute reads as 0, and no
            // range is declared for them.
            get { return (int) this["S3RetryCount"];}
        }

        [ConfigurationProperty("InitialS3RetryDelayMs")]
        public int InitialS3RetryDelayMs
        {
            get { return (int) this["InitialS3RetryDelayMs"];}
        }

        /// <summary>
        /// How often should we check for uploads that have not saved their file to S3.
        /// When an upload is finished it is saved in UploadedToFileManager state and is
        /// then managed by a separate process that both performs the committing to the atomic
        /// data store as well as uploading to S3 so that other services can view a file.  Once
        /// saved to S3 the status is changed to committed.  If no changes to status are seen
        /// for the AbandonedUploadTimeout period the upload is considered abandoned and will
        /// be cleaned up.  This parameter determines how often we look for any uploads that
        /// have not changed states within the timeout. 
        /// </summary>
        [ConfigurationProperty("AbandonedUploadCheckFrequencySeconds")]
        public int AbandonedUploadCheckFrequencySeconds
        {
            // The frequency and both timeouts below are in seconds.
            get { return (int) this["AbandonedUploadCheckFrequencySeconds"];}
        }

        /// <summary>
        /// How long to wait after a file has been marked as an uploaded with no status changes
        /// before we consider the upload to have been abandoned.  This transition occurs after
        /// the chunked upload has been finished
        /// </summary>
        [ConfigurationProperty("UploadingToFileManagerTimeoutSeconds")]
        public int UploadingToFileManagerTimeoutSeconds
        {
            get { return (int) this["UploadingToFileManagerTimeoutSeconds"];}
        }

        /// <summary>
        /// How long to wait after a file has been atomically committed with no further
        /// transitions before we consider the upload to have been abandoned.  This is usually
        /// due to failure to store in S3 for some reason or another
        /// </summary>
        [ConfigurationProperty("UploadingToS3TimeoutSeconds")]
        public int UploadingToS3TimeoutSeconds
        {
            get { return (int) this["UploadingToS3TimeoutSeconds"];}
        }
    }
}
