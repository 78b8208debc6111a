namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Specifies logging levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Log using a debug level, the lowest possible level.
        /// </summary>
        Debug,

        /// <summary>
        /// Log using a normal or informational level.
        /// </summary>
        Info,

        /// <summary>
        /// Log using a warn or abnormal level.
        /// </summary>
        Warn,

        /// <summary>
        /// Log using an error level.
        /// </summary>
        Error,

        /// <summary>
        /// Log using a fatal error level, the highest possible level.
        /// </summary>
        Fatal,

    }
}
