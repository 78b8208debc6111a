namespace Autodesk.RevitServer.Storage.FileSystem
{
    /// <summary>
    /// Names used when configuring the file system data store.
    /// </summary>
    internal static class FileSystemNames
    {
        /// <summary>
        /// THe root of the file system for storage.
        /// </summary>
        public const string RootAttribute = "root";

        /// <summary>
        /// Element for the path to the root.
        /// </summary>
        public const string PathElement = "path";
    }
}
