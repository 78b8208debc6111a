using System.IO;

namespace Autodesk.Social.Services.Files.Internals
{
    /// <summary>
    /// A simple interface for saving a Stream to somewhere.
    /// </summary>
    public partial interface IFileStorage<TCallbackContext> where TCallbackContext : System.IComparable
    {
        /// <summary>
        /// Save a file to storage. Supports cancel but does not return until file is persisted.
        /// </summary>
        /// <exception cref="Autodesk.Social.Services.Files.ServiceContracts.AbortSaveException">Throws if cancelled.</exception>
        void SaveFile(Stream streamToSave, string fileNameToSaveAs, SaveFileCallbackInfo<TCallbackContext> callbackInfo);
        /// <summary>
        /// Blocks until saved; maxInputStreamSize sets the most bytes the input may hold.
        /// </summary>
        void SynchronousSaveFile(Stream streamToSave, string fileNameToSaveAs, long maxInputStreamSize);
        /// <summary>
        /// Returns whether a save in progress for that name was cancelled.
        /// </summary>
        bool AbortSave(string fileNameToSaveAs);

        Stream GetFileContents(string fileName);

        void DeleteFile(string fileName);
    }
}
