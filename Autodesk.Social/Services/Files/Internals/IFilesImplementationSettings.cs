/*
 * Gives the temp path and the size limit for synchronous uploads.
 */
namespace Autodesk.Social.Services.Files.Internals
{
    public partial interface IFilesImplementationSettings
    {
        string TempPath { get; }
        long MaxSynchronousUploadSize { get; }
    }
}
