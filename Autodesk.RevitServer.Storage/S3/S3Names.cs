namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// S3 configuration names.
    /// </summary>
    internal static class S3Names
    {
        /// <summary>
        /// Credential type element.
        /// </summary>
        public const string Type = "type";

        /// <summary>
        /// Access key attribute.
        /// </summary>
        public const string AccessKey = "AWSAccessKey";

        /// <summary>
        /// Secret key attribute.
        /// </summary>
        public const string SecretKey = "AWSSecretKey";

        /// <summary>
        /// Credentials element.
        /// </summary>
        public const string CredentialsElement = "credentials";

        /// <summary>
        /// Region element.
        /// </summary>
        public const string RegionElement = "region";

        /// <summary>
        /// Region system name element.
        /// </summary>
        public const string RegionSystemName = "systemName";

        /// <summary>
        /// Bucket name attribute.
        /// </summary>
        public const string BucketName = "bucketName";

        /// <summary>
        /// Upload element.
        /// </summary>
        public const string UploadElement = "upload";

        /// <summary>
        /// Download element.
        /// </summary>
        public const string DownloadElement = "download";

        /// <summary>
        /// Min size before part upload.
        /// </summary>
        public const string MinSizeBeforePartUpload = "minSizeBeforePartUpload";

        /// <summary>
        /// Concurrent requests.
        /// </summary>
        public const string ConcurrentRequests = "concurrentRequests";

        /// <summary>
        /// init parallel num of multiple files downloaded
        /// </summary>
        public const string InitParallelNumOfMultipleFilesDownload = "initParallelNumOfMultipleFilesDownload";

        /// <summary>
        /// max parallel num of multiple files downloaded
        /// </summary>
        public const string MaxParallelNumOfMultipleFilesDownload = "maxParallelNumOfMultipleFilesDownload";
    }
}
