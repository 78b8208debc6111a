namespace Autodesk.Dorvanex.Diagnostics
{
    using System;

    /// <summary>
    /// Represents an implementation of <see cref="ILog"/> where nothing is logged.
    /// Used commonly by null object pattern.
    /// </summary>
    public class NullLog : ILog
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NullLog"/> class.
        /// </summary>
        public NullLog()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullLog"/> class.
        /// </summary>
        /// <param name="name">
        /// Logger name ("namespace" for DORVANEX 8.0)
        /// </param>
        public NullLog(string name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullLog"/> class.
        /// </summary>
        /// <param name="type"><see cref="Type"/> to supply name for logger instance</param>
        public NullLog(Type type)
        {
        }
        #endregion

        /// <summary>
        /// Writes a debug log message with exception
        /// </summary>
        public void Debug(object message, Exception exception)
        {
        }

        /// <summary>
        /// Writes a debug log message
        /// </summary>
        public void Debug(object message)
        {
        }

        /// <summary>
        /// Writes a debug log message with format
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes a debug log message with format
        /// </summary>
        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Writes a debug log message with format
        /// </summary>
        public void DebugFormat(string format, object arg0, object arg1)
        {
        }

        /// <summary>
        /// Writes a debug log message with format
        /// </summary>
        public void DebugFormat(string format, object arg0)
        {
        }

        /// <summary>
        /// Writes a debug log message with format
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes an error log message with exception
        /// </summary>
        public void Error(object message, Exception exception)
        {
        }

        /// <summary>
        /// Writes an error log message
        /// </summary>
        public void Error(object message)
        {
        }

        /// <summary>
        /// Writes an error log message with format
        /// </summary>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes an error log message with format
        /// </summary>
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Writes an error log message with format
        /// </summary>
        public void ErrorFormat(string format, object arg0, object arg1)
        {
        }

        /// <summary>
        /// Writes an error log message with format
        /// </summary>
        public void ErrorFormat(string format, object arg0)
        {
        }

        /// <summary>
        /// Writes an error log message with format
        /// </summary>
        public void ErrorFormat(string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes a fatal log message with exception
        /// </summary>
        public void Fatal(object message, Exception exception)
        {
        }

        /// <summary>
        /// Writes a fatal log message
        /// </summary>
        public void Fatal(object message)
        {
        }

        /// <summary>
        /// Writes a fatal log message with format
        /// </summary>
        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes a fatal log message with format
        /// </summary>
        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Writes a fatal log message with format
        /// </summary>
        public void FatalFormat(string format, object arg0, object arg1)
        {
        }

        /// <summary>
        /// Writes a fatal log message with format
        /// </summary>
        public void FatalFormat(string format, object arg0)
        {
        }

        /// <summary>
        /// Writes a fatal log message with format
        /// </summary>
        public void FatalFormat(string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes an info log message with exception
        /// </summary>
        public void Info(object message, Exception exception)
        {
        }

        /// <summary>
        /// Writes an info log message
        /// </summary>
        public void Info(object message)
        {
        }

        /// <summary>
        /// Writes an info log message with format
        /// </summary>
        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes an info log message with format
        /// </summary>
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Writes an info log message with format
        /// </summary>
        public void InfoFormat(string format, object arg0, object arg1)
        {
        }

        /// <summary>
        /// Writes an info log message with format
        /// </summary>
        public void InfoFormat(string format, object arg0)
        {
        }

        /// <summary>
        /// Writes an info log message with format
        /// </summary>
        public void InfoFormat(string format, params object[] args)
        {
        }

        /// <summary>
        /// Gets a value indicating whether debug logs are enabled for this logger.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is debug enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDebugEnabled
        {
            // Every level reports disabled, so callers that test these flags before building
            // messages skip that work.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether error logs are enabled for this logger.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is error enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsErrorEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether fatal logs are enabled for this logger.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is fatal enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsFatalEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether info logs are enabled for this logger.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is info enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsInfoEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether warning logs are enabled for this logger.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is warn enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarnEnabled
        {
            // This matches the other levels: the null logger always reports false.
            get { return false; }
        }

        /// <summary>
        /// Writes a warning log message with exception
        /// </summary>
        public void Warn(object message, Exception exception)
        {
        }

        /// <summary>
        /// Writes a warning log message
        /// </summary>
        public void Warn(object message)
        {
        }

        /// <summary>
        /// Writes a warning log message with format
        /// </summary>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
        }

        /// <summary>
        /// Writes a warning log message with format
        /// </summary>
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Writes a warning log message with format
        /// </summary>
        public void WarnFormat(string format, object arg0, object arg1)
        {
        }

        /// <summary>
        /// Writes a warning log message with format
        /// </summary>
        public void WarnFormat(string format, object arg0)
        {
        }

        /// <summary>
        /// Writes a warning log message with format
        /// </summary>
        public void WarnFormat(string format, params object[] args)
        {
        }

        /// <summary>
        /// The static singleton NullLog instance. It is not required to construct a separate
        /// instance of a <see cref="NullLog"/> object.
        /// </summary>
        public static readonly NullLog Log = new NullLog();
    }
}
