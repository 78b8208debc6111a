/*
 * Gives the storage path for disk-based file storage.
 */
namespace Autodesk.Social.Services.Files.Internals
{
    internal partial interface IDiskFileStorageSettings
    {
        string StoragePath { get; }
    }
}
