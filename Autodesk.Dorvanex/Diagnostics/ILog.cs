/*
 * Defines the logging contract used across the program: five levels, Debug, Info, Warn, Error and
 * Fatal, each with the same members, a flag saying whether the level is on and seven ways to write
 * a message, plain, with an exception, or formatted. The shown code only declares the contract;
 * what is written, and where, depends on the implementation.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
    using System;

    /// <summary>
    /// A logger: a message, with or without an exception or a format, at one of five levels.
    /// Implemented by <see cref="NullLog"/> and <see cref="AbstractLog"/>.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Lets a caller test the level before building a costly message, so that work can be
        /// skipped when the level is off.
        /// </summary>
        bool IsDebugEnabled { get; }
        void Debug(object message);
        void Debug(object message, Exception exception);
        /// <summary>
        /// The only overload taking an IFormatProvider, so a caller can choose the culture used for
        /// numbers and dates in the message.
        /// </summary>
        void DebugFormat(IFormatProvider provider, string format, params object[] args);
        /// <summary>
        /// For calls with one, two or three arguments, C# picks these fixed overloads over the
        /// params form, so such calls need no argument array.
        /// </summary>
        void DebugFormat(string format, object arg0, object arg1, object arg2);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, params object[] args);

        bool IsInfoEnabled { get; }
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(IFormatProvider provider, string format, params object[] args);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, params object[] args);

        bool IsWarnEnabled { get; }
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, params object[] args);

        bool IsErrorEnabled { get; }
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, params object[] args);

        bool IsFatalEnabled { get; }
        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormat(IFormatProvider provider, string format, params object[] args);
        void FatalFormat(string format, object arg0, object arg1, object arg2);
        void FatalFormat(string format, object arg0, object arg1);
        void FatalFormat(string format, object arg0);
        void FatalFormat(string format, params object[] args);
    }
}
