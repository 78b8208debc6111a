/*
 * Maps two optional upload settings for S3: an integer count of concurrent requests and a long
 * size threshold named for switching to part uploads.
 */
using System.Configuration;

namespace Autodesk.RevitServer.Storage.S3
{
    internal class S3UploadElement : ConfigurationElement
    {
        [ConfigurationProperty("concurrentRequests", IsRequired = false)]
        public int ConcurrentRequests => (int)this["concurrentRequests"];

        [ConfigurationProperty("minSizeBeforePartUpload", IsRequired = false)]
        public long MinSizeBeforePartUpload => (long)this["minSizeBeforePartUpload"];
    }
}
