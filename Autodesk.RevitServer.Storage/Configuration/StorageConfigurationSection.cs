using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using Autodesk.RevitServer.Storage.FileSystem;
using Autodesk.RevitServer.Storage.S3;

namespace Autodesk.RevitServer.Storage.Configuration
{
    /// <summary>
    /// Storage Configuration Section maps the unity configuration revitserver.storage section to objects
    /// </summary>
    internal class StorageConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the default provider element.
        /// </summary>
        /// <value>
        /// The default provider element.
        /// </value>
        [SuppressMessage(
                         "Microsoft.Performance",
                         "CA1811:AvoidUncalledPrivateCode",
                         Justification = "Accessed via attribute. Accessed via attribute.")]
        [ConfigurationProperty("defaultProvider", IsRequired = false)]
        public DefaultProviderElement DefaultProvider => (DefaultProviderElement)this["defaultProvider"];

        /// <summary>
        /// The keyPath element supplies the format strings; an unset one keeps its default.
        /// </summary>
        [SuppressMessage(
                         "Microsoft.Performance",
                         "CA1811:AvoidUncalledPrivateCode",
                         Justification = "Accessed via attribute.  Accessed via attribute.")]
        [ConfigurationProperty("keyPath", IsRequired = false)]
        public KeyPathElement KeyPath => (KeyPathElement)this["keyPath"];

        /// <summary>
        /// Settings for the local file system provider, which include both the data root and the
        /// message store root.
        /// </summary>
        [ConfigurationProperty("fileSystem", IsRequired = false)]
        public FileSystemConfiguration FileSystem => (FileSystemConfiguration)this["fileSystem"];

        /// <summary>
        /// Settings for the S3 provider, which live in the same revitserver.storage section.
        /// </summary>
        [SuppressMessage(
                         "Microsoft.Performance",
                         "CA1811:AvoidUncalledPrivateCode",
                         Justification = "Accessed via attribute.  Accessed via attribute.")]
        [ConfigurationProperty("S3", IsRequired = false)]
        public S3Configuration S3 => (S3Configuration)this["S3"];
    }
}
