/*
 * Lifecycle state of a stored file's upload.
 */
namespace Autodesk.Social.Services.Files.Repository
{
    public enum UploadStatus
    {
        /// <summary>
        /// Unknown is 0, so an unset UploadStatus reads as Unknown.
        /// </summary>
        Unknown = 0,
        Uploading = 1,
        Processing = 2,
        UploadComplete = 3
    }
}
