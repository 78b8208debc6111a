/*
 * Base for loggers: every level method tests the matching Is*Enabled flag and, only when it is on,
 * hands level, message and exception to one write delegate. Format overloads build the text with
 * string.Format first and always pass a null exception. Plain overloads pass the message object
 * through untouched. Subclasses supply the five flags and WriteInternal, and may replace the sink
 * by passing a handler to the constructor.
 */
using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    public abstract class AbstractLog : ILog
    {
        // write - func
        private readonly Action<LogLevel, object, Exception> write;

        public abstract bool IsDebugEnabled { get; }
        public abstract bool IsInfoEnabled { get; }
        public abstract bool IsWarnEnabled { get; }
        public abstract bool IsErrorEnabled { get; }
        public abstract bool IsFatalEnabled { get; }

        /// <summary>
        /// Set only by the constructor and may be null.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A supplied writeHandler replaces WriteInternal entirely, and WriteInternal is then never
        /// reached from these methods. The delegate to the abstract method binds to the subclass
        /// override, even though it is created in the base constructor.
        /// </summary>
        protected AbstractLog(string name = null, Action<LogLevel, object, Exception> writeHandler = null)
        {
            this.Name = name;
            write = writeHandler ?? this.WriteInternal;
        }

        /// <summary>
        /// The flag is checked first, so a disabled level costs only a property read and nothing is
        /// formatted.
        /// </summary>
        public virtual void Debug(object message)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, message, null);
            }
        }

        /// <summary>
        /// The exception reaches the sink unchanged; no format overload can pass one.
        /// </summary>
        public virtual void Debug(object message, Exception exception)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, message, exception);
            }
        }

        /// <summary>
        /// The provider decides how numbers and dates in args are written. The other overloads pass
        /// null, which means the current culture. For example,
        /// DebugFormat(CultureInfo.InvariantCulture, "{0}", 1.5) writes "1.5" under any current
        /// culture.
        /// </summary>
        public virtual void DebugFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(formatProvider, format, args), null);
            }
        }

        /// <summary>
        /// A format index past the given arguments, such as "{3}" here, makes string.Format throw
        /// FormatException, but only when the level is enabled.
        /// </summary>
        public virtual void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        public virtual void DebugFormat(string format, object arg0, object arg1)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, arg0, arg1), null);
            }
        }

        public virtual void DebugFormat(string format, object arg0)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Takes any other argument count, or an array the caller built.
        /// </summary>
        public virtual void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                write(LogLevel.Debug, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Same pattern as Debug, gated by IsInfoEnabled.
        /// </summary>
        public virtual void Info(object message)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, message, null);
            }
        }

        public virtual void Info(object message, Exception exception)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, message, exception);
            }
        }

        public virtual void InfoFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(formatProvider, format, args), null);
            }
        }

        public virtual void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// Not virtual, unlike the params overload, so a subclass changes its output only through
        /// IsInfoEnabled and the write delegate; the same holds for the fixed-argument Warn, Error
        /// and Fatal overloads.
        /// </summary>
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, arg0, arg1), null);
            }
        }

        public void InfoFormat(string format, object arg0)
        {
            if (IsInfoEnabled)
            {
                write(LogLevel.Info, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Same pattern, gated by IsWarnEnabled.
        /// </summary>
        public virtual void Warn(object message)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, message, null);
            }
        }

        public virtual void Warn(object message, Exception exception)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, message, exception);
            }
        }

        public virtual void WarnFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(formatProvider, format, args), null);
            }
        }

        public virtual void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, args), null);
            }
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, arg0, arg1), null);
            }
        }

        public void WarnFormat(string format, object arg0)
        {
            if (IsWarnEnabled)
            {
                write(LogLevel.Warn, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Same pattern, gated by IsErrorEnabled.
        /// </summary>
        public virtual void Error(object message)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, message, null);
            }
        }

        public virtual void Error(object message, Exception exception)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, message, exception);
            }
        }

        public virtual void ErrorFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(formatProvider, format, args), null);
            }
        }

        public virtual void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, args), null);
            }
        }

        /// <summary>
        /// These three fixed-argument overloads are listed from one to three arguments, the reverse
        /// of the other levels; behaviour is the same.
        /// </summary>
        public void ErrorFormat(string format, object arg0)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, arg0), null);
            }
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, arg0, arg1), null);
            }
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsErrorEnabled)
            {
                write(LogLevel.Error, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        /// <summary>
        /// Same pattern, gated by IsFatalEnabled.
        /// </summary>
        public virtual void Fatal(object message)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, message, null);
            }
        }

        public virtual void Fatal(object message, Exception exception)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, message, exception);
            }
        }

        public virtual void FatalFormat(IFormatProvider formatProvider, string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(formatProvider, format, args), null);
            }
        }

        public virtual void FatalFormat(string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, args), null);
            }
        }

        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, arg0, arg1, arg2), null);
            }
        }

        public void FatalFormat(string format, object arg0, object arg1)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, arg0, arg1), null);
            }
        }

        public void FatalFormat(string format, object arg0)
        {
            if (IsFatalEnabled)
            {
                write(LogLevel.Fatal, string.Format(null, format, arg0), null);
            }
        }

        /// <summary>
        /// Default sink, called only when no handler was passed and only after the level check has
        /// passed. message may be any object, and exception may be null.
        /// </summary>
        protected abstract void WriteInternal(LogLevel level, object message, Exception exception);
    }
}
