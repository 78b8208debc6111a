/*
 * Field names for the JSON records written by DiagnosticsLayout, plus the GlobalContext property
 * names that Log4NetApplication sets for log names and folders.
 */
using System;
using Autodesk.Dorvanex;

namespace Autodesk.Dorvanex.Diagnostics.log4net
{
    internal static class Keys
    {
        /// <summary>
        /// DiagnosticsLayout removes these four keys from records built from event properties.
        /// </summary>
        public const string AnalyticsLogName = "AnalyticsLogName";
        public const string AnalyticsLogPath = "AnalyticsLogPath";
        public const string Data = "data";
        public const string DiagnosticsLogName = "DiagnosticsLogName";
        public const string DiagnosticsLogPath = "DiagnosticsLogPath";
        public const string Exception = "exception";
        public const string Level = "level";
        public const string Logger = "logger";
        public const string Message = "message";
        public const string Timestamp = "timestamp";
    }
}
