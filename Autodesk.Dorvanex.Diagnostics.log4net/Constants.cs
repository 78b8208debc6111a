/*
 * Names the embedded log4net configuration resource, the default configuration section and the log
 * file extension used when configuring logging.
 */
using Autodesk.Dorvanex;

namespace Autodesk.Dorvanex.Diagnostics.log4net
{
    internal static class Constants
    {
        public const string AnalyticsLogNameProperty = "AnalyticsLogName";
        public const string AnalyticsLogPathProperty = "AnalyticsLogPath";
        public const string ConfigResourceName = "Autodesk.Dorvanex.Diagnostics.log4net.log4net.config";
        public const string DiagnosticsLogNameProperty = "DiagnosticsLogName";
        public const string DiagnosticsLogPathProperty = "DiagnosticsLogPath";
        public const string Log4NetApplicationName = "Log4NetApplication";
        public const string Log4NetSection = "log4net";
        /// <summary>
        /// Passed to Path.ChangeExtension, which adds the dot itself.
        /// </summary>
        public const string LogExtension = "log";
    }
}
