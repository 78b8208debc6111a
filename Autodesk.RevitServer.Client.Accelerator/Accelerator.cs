/*
 * Runs a single-instance background process that sets up file logging under the user's local
 * app-data cache folder, initializes the cache manager on that folder, then blocks in a WPF
 * dispatcher message loop until shutdown. Logging is registered before the first log call. The
 * activity manager, cache manager, web services and listener are disposed in reverse order once
 * the loop exits. Any exception in this sequence is logged rather than propagated.
 */
using System;
using System.Diagnostics;
using System.IO;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.RevitServer.Client.Accelerator.Core;
using ManagedAdWebServices = AdWebServicesInterop.ManagedAdWebServices;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Client.Accelerator
{
    public class Accelerator
    {
        /// <summary>
        /// Created once when the type initializes and used by both the startup log message and the
        /// error handler.
        /// </summary>
        private static Autodesk.Dorvanex.IExecutionContext context = Autodesk.Dorvanex.ApplicationServices.Context.CreateChildContext();

        public static void Main()
        {
            // the dispatcher should drive the background work with the PACCore
            // this application should exit after the dispatcher shuts down
            try
            {
                // Returns before logging is set up, so a duplicate launch exits silently.
                if (PACIsRunning())
                {
                    return;
                }

                var root = string.Empty;

                var localAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The root is LocalApplicationData\Autodesk\Revit\PacCache and serves both as the
                // cache location and as the parent of the Logs folder.
                root = Path.Combine(localAppFolder, "Autodesk", "Revit", "PacCache");

                InitLogging(root);
                context.GetLogger().Info("Successfully initialized PAC logging.");

                using (Autodesk.RevitServer.Client.Accelerator.Core.ActivityManager am = Autodesk.RevitServer.Client.Accelerator.Core.ActivityManager.Instance)
                using (ICacheManager cm = PacCacheManager.Instance)
                {
                    // The cache root is set before the dispatcher starts.
                    PacCacheManager.Instance.Init(root);

                    using (var revitServices = new ManagedAdWebServices())
                    using (var listener = new ActivityListener())
                    {
                        // The dispatcher's Run starts the message pump.
                        // Thus the main's thread will be blocked in the Message Loop
                        // until something somewhere will call Dispatcher.CurrentDispatcher.InvokeShutdown()
                        System.Windows.Threading.Dispatcher.Run();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from setup or from disposing the managers are logged and swallowed,
                // so the process still returns normally.
                context.CreateChildContext().GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Checks whether another process with the same name is already running
        /// </summary>
        private static bool PACIsRunning()
        {
            var thisProc = Process.GetCurrentProcess();

            // The count includes the current process, so with two same-named processes the length
            // is 2 and this returns true.
            return (Process.GetProcessesByName(thisProc.ProcessName)).Length > 1;
        }

        /// <summary>
        /// Inits logging to file
        /// </summary>
        private static void InitLogging(string rootCachePath)
        {
            try
            {
                string logDirectory = Path.Combine(rootCachePath, "Logs");
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }

                // Analytics and diagnostics share one Logs folder and are told apart only by file
                // name.
                IDictionary<string, object> parameterValues = new Dictionary<string, object>
                {
                    {
                        "analytics.LogPath",
                        logDirectory
                    },
                    {
                        "analytics.LogFile",
                        "pacAnalytics.log"
                    },
                    {
                        "diagnostics.LogPath",
                        logDirectory
                    },
                    {
                        "diagnostics.LogFile",
                        "pac.log"
                    },
                };

                // Failures here are swallowed by the empty catch, so Main continues even without
                // file logging.
                Autodesk.Dorvanex.ApplicationServices.Instance.RegisterApplication<Autodesk.Dorvanex.Diagnostics.log4net.Log4NetApplication>(parameterValues);
            }
            catch (Exception)
            {
            }
        }
    }
}
