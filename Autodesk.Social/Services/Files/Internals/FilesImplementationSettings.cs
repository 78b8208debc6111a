/*
 * Copies the temp path and the synchronous upload size limit out of the FilesConfiguration section
 * once, in the constructor, so an existing instance never sees later configuration changes; the
 * private setters keep both values fixed.
 */
using Autodesk.Social.Services.Files.Configuration;
using System.Configuration;

namespace Autodesk.Social.Services.Files.Internals
{
    using Autodesk.Social.Web;



    internal class FilesImplementationSettings : IFilesImplementationSettings
    {
        #region IFilesImplementationSettings Members

        public string TempPath { get; private set; }

        public long MaxSynchronousUploadSize { get; private set; }

        #endregion
        #region Ctors

        public FilesImplementationSettings()
        {
            FilesConfiguration filesConfig = (FilesConfiguration)ConfigurationManager.GetSection("FilesConfiguration");
            this.TempPath = filesConfig.TempPath;
            this.MaxSynchronousUploadSize = filesConfig.MaxSynchronousUploadSize;
        }
        #endregion
    }
}
