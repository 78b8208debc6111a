using System;
using System.IO;
using System.Threading;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Utils
{
    /// <summary>
    /// File system helpers of the cache: folder creation and removal.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Creates the folder (and its parents) when it does not exist yet.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Deletes the folder with all it holds, trying up to retryCount times (a file may be held
        /// open for a moment), and creates it again empty when reCreateDir is set. Failures are
        /// logged to the given context. Returns whether the folder was removed.
        /// </summary>
        public static bool DumpDirectory(string path, IExecutionContext context = null, int retryCount = 10, bool reCreateDir = false)
        {
            var dumped = false;
            for (var attempt = 0; attempt < Math.Max(1, retryCount) && !dumped; attempt++)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }

                    dumped = true;
                }
                catch (Exception e)
                {
                    if (context != null)
                    {
                        context.GetLogger().Warn(string.Format("Unable to dump directory {0}.", path), e);
                    }

                    Thread.Sleep(100);
                }
            }

            if (reCreateDir)
            {
                CreateDirectory(path);
            }

            return dumped;
        }
    }
}
