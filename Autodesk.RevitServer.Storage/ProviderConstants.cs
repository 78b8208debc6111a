namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Well-known storage providers.
    /// </summary>
    public static class ProviderConstants
    {
        /// <summary>
        /// Attribute for storage providers.
        /// </summary>
        public const string Provider = "provider";

        /// <summary>
        /// S3/MinIO provider.
        /// </summary>
        public const string S3 = "S3";

        /// <summary>
        /// File System provider.
        /// </summary>
        public const string FileSystem = "fileSystem";
    }
}
