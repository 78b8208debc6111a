/*
 * Implements IFileIO by passing each call directly to the static File and Path methods, so
 * exceptions from those methods reach callers unchanged.
 */
using System.IO;
using Autodesk.Social.Core.Files;

namespace Autodesk.Social.Core.Implementation.Files
{
    internal class FileIOImplementation : IFileIO
    {
        public Stream Open(string path, FileMode mode, FileAccess access)
        {
            return File.Open(path, mode, access);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }
    }
}
