/*
 * Maps the S3 section of the .NET configuration file onto typed properties. Each property reads an
 * optional child element through the base ConfigurationElement indexer and casts it to its element
 * class. None of these elements is required, so an element left out of the file gives an element
 * object with its default values instead of null.
 */
namespace Autodesk.RevitServer.Storage.S3
{
    using System.Configuration;
    using Autodesk.RevitServer.Storage.MessageStore;

    internal class S3Configuration : ConfigurationElement
    {
        [ConfigurationProperty("credentials", IsRequired = false)]
        public S3CredentialsElement Credentials
        {
            get { return (S3CredentialsElement)this["credentials"]; }
        }

        /// <summary>
        /// The client factory reads SystemName and ServiceUrl from this element when request
        /// metadata gives no region.
        /// </summary>
        [ConfigurationProperty("region", IsRequired = false)]
        public S3RegionElement Region
        {
            get { return (S3RegionElement)this["region"]; }
        }

        [ConfigurationProperty("messageStore", IsRequired = false)]
        public MessageStoreElement MessageStore
        {
            get { return (MessageStoreElement)this["messageStore"]; }
        }

        [ConfigurationProperty("upload", IsRequired = false)]
        public S3UploadElement Upload
        {
            get { return (S3UploadElement)this["upload"]; }
        }

        [ConfigurationProperty("download", IsRequired = false)]
        public S3DownloadElement Download
        {
            get { return (S3DownloadElement)this["download"]; }
        }
    }
}
