using System;
using System.IO;
using System.Threading;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Utils
{
    /// <summary>
    /// Directory helpers that tolerate files held open for a moment by another process.
    /// </summary>
    public static class FileUtils
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes a directory with all it holds, trying up to retryCount times, and creates it
        /// again, empty, when reCreateDir is set. Returns false when it could not be deleted.
        /// </summary>
        public static bool DumpDirectory(string path, Action<Exception> onError = null, int retryCount = 10, bool reCreateDir = false)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    break;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    if (attempt >= retryCount)
                    {
                        onError?.Invoke(e);
                        return false;
                    }
                    Thread.Sleep(100);
                }
            }

            if (reCreateDir)
            {
                Directory.CreateDirectory(path);
            }
            return true;
        }
    }
}
