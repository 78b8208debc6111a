namespace Autodesk.Social.Core.Files
{
    // Simple IO abstraction to aid testing.
    public partial interface IFileIO
    {
        /// <summary>
        /// Mode and access pass straight through, so callers choose whether an existing file is
        /// opened, created or truncated.
        /// </summary>
        System.IO.Stream Open(string path, System.IO.FileMode mode, System.IO.FileAccess access);
        void DeleteFile(string path);
        string GetRandomFileName();
    }
}
