namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Names and defaults for the storage section of configuration.
    /// </summary>
    /// <remarks>
    /// Exposed as part of development-time configuration checking only.
    /// </remarks>
    internal static class StorageNames
    {
        /// <summary>
        /// Name of the configuration section.
        /// </summary>
        public const string SectionName = "revitserver.storage";

        /// <summary>
        /// Configuration element for the default storage provider.
        /// </summary>
        public const string DefaultProvider = "defaultProvider";

        /// <summary>
        /// Format to append keypath extension.
        /// </summary>
        public const string KeyPath = "keyPath";

        /// <summary>
        /// The format for model identifier.
        /// </summary>
        public const string ModelDataFormat = "modelDataFormat";

        /// <summary>
        /// The format for model identifier.
        /// </summary>
        public const string PublishModelDataFormat = "publishModelDataFormat";

        /// <summary>
        /// The generic path separator format to use.
        /// </summary>
        public const string PathFormat = "pathFormat";
    }
}
