namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Holds common properties used by diagnostics logging.
    /// </summary>
    public static class DiagnosticProperties
    {
        /// <summary>
        /// Name of the diagnostics logger registered by the DiagnosticsLogFactory.
        /// </summary>
        public const string DiagnosticsLogger = "DorvanexDiagnostics";

        /// <summary>
        /// Name of the analytics logger registered by the DiagnosticsLogFactory.
        /// </summary>
        public const string AnalyticsLogger = "DorvanexAnalytics";

        /// <summary>
        /// Metrics name property added to the HttpContext, settings, and metrics log file metadata.
        /// </summary>
        public const string MetricsName = "diagnostics.MetricsName";

        /// <summary>
        /// Name of the general purpose named logger registered by the DiagnosticsLogFactory.
        /// </summary>
        public const string NamedLogger = "DorvanexNamed";

        /// <summary>
        /// File name property added to the HttpContext and logging settings which specifies the diagnostics
        /// logging file name. Value defaults to DiagnosticNode.log if this property is not provided.
        /// </summary>
        public const string LogFile = "diagnostics.LogFile";

        /// <summary>
        /// File path property added to the HttpContext and logging settings which specifies the diagnostics
        /// logging file path. Value defaults to an iis or program data directory depending on if the host
        /// is interactive (e.g. web) or not (system, service).
        /// </summary>
        public const string LogPath = "diagnostics.LogPath";

        /// <summary>
        /// File name property added to the HttpContext and logging settings which specifies the analytics
        /// logging file name. Value defaults to DiagnosticNode.analytics.log if this property is not provided.
        /// </summary>
        public const string AnalyticsLogFile = "analytics.LogFile";

        /// <summary>
        /// File path property added to the HttpContext and logging settings which specifies the analytics
        /// logging file path. Value defaults to an iis or program data directory depending on if the host
        /// is interactive (e.g. web) or not (system, service).
        /// </summary>
        public const string AnalyticsLogPath = "analytics.LogPath";

    }
}
