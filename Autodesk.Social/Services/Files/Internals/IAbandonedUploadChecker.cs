/*
 * Cleans up uploads judged abandoned, using the repository and storage passed in.
 */
using Autodesk.Social.Services.Files.Repository;

namespace Autodesk.Social.Services.Files.Internals
{
    // public to aid testing
    public partial interface IAbandonedUploadChecker
    {
        void DeleteAbandonedVersions(IFileRepository fileRepository, IFileStorage<SaveFileCallbackContext> fileStorage);
    }
}
