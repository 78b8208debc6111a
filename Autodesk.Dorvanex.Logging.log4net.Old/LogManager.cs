namespace Autodesk.Dorvanex.Logging
{
    using System;

    /// <summary>
    /// Hands out loggers by type, for classes that hold a static logger of their own.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Returns a log4net-backed logger named after the type's full name, so its level and
        /// appenders come from the log4net configuration.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            return new log4net.Old.Log(type.FullName);
        }
    }
}
