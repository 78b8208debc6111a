using System.Configuration;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Represets the region element in the revitserver.storage configuration section
    /// </summary>
    internal class S3RegionElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the system name.
        /// </summary>
        /// <value>
        /// The name of the system.
        /// </value>
        [ConfigurationProperty("systemName", IsRequired = false)]
        public string SystemName => (string)this["systemName"];

        /// <summary>
        /// Gets the name of the bucket.
        /// </summary>
        /// <value>
        /// The name of the bucket.
        /// </value>
        [ConfigurationProperty("bucketName", IsRequired = false)]
        public string BucketName => (string)this["bucketName"];
    }
}
