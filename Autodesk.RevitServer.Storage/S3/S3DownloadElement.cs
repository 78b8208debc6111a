/*
 * Maps two optional integer attributes that give the initial and the maximum parallel number for
 * downloading multiple files, read from the S3 configuration.
 */
using System.Configuration;

namespace Autodesk.RevitServer.Storage.S3
{
    internal class S3DownloadElement : ConfigurationElement
    {
        [ConfigurationProperty("initParallelNumOfMultipleFilesDownload", IsRequired = false)]
        public int InitParallelNum => (int)this["initParallelNumOfMultipleFilesDownload"];

        [ConfigurationProperty("maxParallelNumOfMultipleFilesDownload", IsRequired = false)]
        public int MaxParallelNum => (int)this["maxParallelNumOfMultipleFilesDownload"];
    }
}
