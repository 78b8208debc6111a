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

        /// <summary>
        /// Gets the URL of an S3 server other than Amazon's (e.g. http://127.0.0.1:5005), reached with
        /// path-style addressing; empty for Amazon's own endpoint of the region.
        /// </summary>
        [ConfigurationProperty("serviceUrl", IsRequired = false)]
        public string ServiceUrl => (string)this["serviceUrl"];
    }
}
