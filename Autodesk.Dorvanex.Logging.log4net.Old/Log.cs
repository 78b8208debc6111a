namespace Autodesk.Dorvanex.Logging.log4net.Old
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// The log4net object that is responsible for logging messages.
    /// </summary>
    public class Log : ILog
    {
        /// <summary>
        /// Every call is forwarded to the log4net logger with this name, so its level and appenders
        /// come from the log4net configuration.
        /// </summary>
        private global::log4net.ILog _innerLog;
        /// <summary>
        /// Timers live in this instance, so a timer id only works with the Log that created it; the
        /// concurrent dictionary lets several threads start and stop timers at once.
        /// </summary>
        private ConcurrentDictionary<Guid, Stopwatch> _timers = new ConcurrentDictionary<Guid, Stopwatch>();

        /// <summary>Creates a new instance of the <see cref="Autodesk.Dorvanex.Logging.log4net.Old.Log"/> class.</summary>
        /// <param name="name">The name of the logger.</param>
        public Log(string name)
        {
            // Whitespace names are rejected too, but the exception is still ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }
            _innerLog = global::log4net.LogManager.GetLogger(name);
        }

        /// <summary>Adds a custom property to the <see cref="global::log4net.ThreadContext"/>, so that
        /// it is logged with the messages of the current thread.</summary>
        /// <param name="name">The name of the logging property.</param>
        /// <param name="value">The value of the logging property.</param>
        public void AddContextProperty(string name, object value)
        {
            // ThreadContext properties belong to the calling thread, so a value set here does not
            // follow work onto other threads or pool tasks.
            global::log4net.ThreadContext.Properties[name] = value;
        }

        /// <summary>Removes a custom context property from the current thread.</summary>
        /// <param name="name">The name of the logging property.</param>
        public void RemoveContextProperty(string name)
        {
            global::log4net.ThreadContext.Properties.Remove(name);
        }

        /// <summary>Starts a new stopwatch.</summary>
        /// <returns>The id of the stopwatch that has been created and started.</returns>
        public Guid StartTimer()
        {
            // A fresh Guid keeps ids unique, so TryAdd never finds the key taken and its result
            // can be ignored.
            var timerId = Guid.NewGuid();
            var timer = new Stopwatch();
            _timers.TryAdd(timerId, timer);
            // The stopwatch starts after it is stored, so the time to add it to the dictionary is
            // not counted in the duration.
            timer.Start();
            return timerId;
        }

        /// <summary>Stops the stopwatch with the specified id.</summary>
        /// <param name="timerId">The id of the stopwatch that should be stopped.</param>
        /// <returns>The duration of the timer in milliseconds.</returns>
        public long StopTimer(Guid timerId)
        {
            // An unknown, already stopped or reset id gives 0 rather than throwing, so the logged
            // duration is 0 in that case.
            var duration = 0L;
            Stopwatch timer;
            if (_timers.TryGetValue(timerId, out timer))
            {
                // The timer is removed once it is stopped, so a second StopTimer or Duration call
                // with the same id returns 0.
                timer.Stop();
                duration = timer.ElapsedMilliseconds;
                // Durations come from ElapsedMilliseconds and are cut down to whole milliseconds;
                // a run of 1.9 ms reports 1.
                _timers.TryRemove(timerId, out timer);
            }
            return duration;
        }

        /// <summary>Resets the stopwatch</summary>
        /// <param name="timerId">The id of the stopwatch to reset.</param>
        public void ResetTimer(Guid timerId)
        {
            Stopwatch timer;
            // Resetting only discards the timer; a later StopTimer with this id returns 0 and a
            // new timer needs StartTimer.
            _timers.TryRemove(timerId, out timer);
        }

        // From the ILog interface...
        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="message">A log message that will get flattened and logged with associated durations.</param>
        /// <param name="exception">An option exception to log.</param>
        public void Duration(Guid timerId, object message, Exception exception)
        {
            // Duration stops and removes the timer, so each timer id can be logged only once.
            LogDuration(timerId, message, exception);
        }

        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="message">A log message that will get flattened and logged with associated durations.</param>
        public void Duration(Guid timerId, object message)
        {
            LogDuration(timerId, message, null);
        }

        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DurationFormat(Guid timerId, IFormatProvider provider, string format, params object[] args)
        {
            // The message is formatted here before the timer is stopped, so formatting time is
            // counted in the duration and a bad format string throws while the timer is still
            // registered.
            LogDuration(timerId, string.Format(provider, format, args), null);
        }

        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DurationFormat(Guid timerId, string format, object arg0, object arg1, object arg2)
        {
            // Formatting happens whether or not INFO is enabled, because the timer must be stopped
            // either way.
            LogDuration(timerId, string.Format(format, arg0, arg1, arg2), null);
        }

        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DurationFormat(Guid timerId, string format, object arg0, object arg1)
        {
            LogDuration(timerId, string.Format(format, arg0, arg1), null);
        }

        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DurationFormat(Guid timerId, string format, object arg0)
        {
            LogDuration(timerId, string.Format(format, arg0), null);
        }

        /// <summary>
        /// Logs a timed message with each property logged as a separate message property instead
        /// of being embedded within a sub-property.
        /// </summary>
        /// <param name="timerId">The id of the timer returned from StartTimer.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DurationFormat(Guid timerId, string format, params object[] args)
        {
            LogDuration(timerId, string.Format(format, args), null);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.Debug(object, Exception)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">An option exception to log.</param>
        public void Debug(object message, Exception exception)
        {
            _innerLog.Debug(message, exception);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.Debug(object)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void Debug(object message)
        {
            _innerLog.Debug(message);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.DebugFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        /// <param name="provider">Format provider to use.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            _innerLog.DebugFormat(provider, format, args);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.DebugFormat(string, object, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg2">Argument 2 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            _innerLog.DebugFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.DebugFormat(string, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DebugFormat(string format, object arg0, object arg1)
        {
            _innerLog.DebugFormat(format, arg0, arg1);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.DebugFormat(string, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DebugFormat(string format, object arg0)
        {
            _innerLog.DebugFormat(format, arg0);
        }

        /// <summary>
        /// This method is called when a debug message is to be logged.
        /// <see cref="global::log4net.ILog.DebugFormat(string, object[])"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void DebugFormat(string format, params object[] args)
        {
            _innerLog.DebugFormat(format, args);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.Error(object, Exception)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">An option exception to log.</param>
        public void Error(object message, Exception exception)
        {
            _innerLog.Error(message, exception);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.Error(object)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void Error(object message)
        {
            _innerLog.Error(message);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.ErrorFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        /// <param name="provider">Format provider to use.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            _innerLog.ErrorFormat(provider, format, args);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.ErrorFormat(string, object, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg2">Argument 2 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            _innerLog.ErrorFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.ErrorFormat(string, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void ErrorFormat(string format, object arg0, object arg1)
        {
            _innerLog.ErrorFormat(format, arg0, arg1);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.ErrorFormat(string, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void ErrorFormat(string format, object arg0)
        {
            _innerLog.ErrorFormat(format, arg0);
        }

        /// <summary>
        /// This method is called when an error message is to be logged.
        /// <see cref="global::log4net.ILog.ErrorFormat(string, object[])"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void ErrorFormat(string format, params object[] args)
        {
            _innerLog.ErrorFormat(format, args);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.Fatal(object, Exception)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">An option exception to log.</param>
        public void Fatal(object message, Exception exception)
        {
            _innerLog.Fatal(message, exception);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.Fatal(object)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void Fatal(object message)
        {
            _innerLog.Fatal(message);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.FatalFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        /// <param name="provider">Format provider to use.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            _innerLog.FatalFormat(provider, format, args);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.FatalFormat(string, object, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg2">Argument 2 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            _innerLog.FatalFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.FatalFormat(string, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void FatalFormat(string format, object arg0, object arg1)
        {
            _innerLog.FatalFormat(format, arg0, arg1);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.FatalFormat(string, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void FatalFormat(string format, object arg0)
        {
            _innerLog.FatalFormat(format, arg0);
        }

        /// <summary>
        /// This method is called when a fatal message is to be logged.
        /// <see cref="global::log4net.ILog.FatalFormat(string, object[])"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void FatalFormat(string format, params object[] args)
        {
            _innerLog.FatalFormat(format, args);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.Info(object, Exception)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">An option exception to log.</param>
        public void Info(object message, Exception exception)
        {
            _innerLog.Info(message, exception);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.Info(object)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void Info(object message)
        {
            _innerLog.Info(message);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.InfoFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        /// <param name="provider">Format provider to use.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            _innerLog.InfoFormat(provider, format, args);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.InfoFormat(string, object, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg2">Argument 2 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            _innerLog.InfoFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.InfoFormat(string, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void InfoFormat(string format, object arg0, object arg1)
        {
            _innerLog.InfoFormat(format, arg0, arg1);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.InfoFormat(string, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void InfoFormat(string format, object arg0)
        {
            _innerLog.InfoFormat(format, arg0);
        }

        /// <summary>
        /// This method is called when an info message is to be logged.
        /// <see cref="global::log4net.ILog.InfoFormat(string, object[])"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void InfoFormat(string format, params object[] args)
        {
            _innerLog.InfoFormat(format, args);
        }

        /// <summary>
        /// This method is called to determine if logging for debug is enabled.
        /// <see cref="global::log4net.ILog.IsDebugEnabled"/>
        /// </summary>
        /// <returns>True if debug logging is enabled.</returns>
        public bool IsDebugEnabled
        {
            get { return _innerLog.IsDebugEnabled; }
        }

        /// <summary>
        /// This method is called to determine if logging for error is enabled.
        /// <see cref="global::log4net.ILog.IsErrorEnabled"/>
        /// </summary>
        /// <returns>True if error logging is enabled.</returns>
        public bool IsErrorEnabled
        {
            get { return _innerLog.IsErrorEnabled; }
        }

        /// <summary>
        /// This method is called to determine if logging for fatal is enabled.
        /// <see cref="global::log4net.ILog.IsFatalEnabled"/>
        /// </summary>
        /// <returns>True if fatal logging is enabled.</returns>
        public bool IsFatalEnabled
        {
            get { return _innerLog.IsFatalEnabled; }
        }

        /// <summary>
        /// This method is called to determine if logging for info is enabled.
        /// <see cref="global::log4net.ILog.IsInfoEnabled"/>
        /// </summary>
        /// <returns>True if info logging is enabled.</returns>
        public bool IsInfoEnabled
        {
            get { return _innerLog.IsInfoEnabled; }
        }

        /// <summary>
        /// This method is called to determine if logging for warn is enabled.
        /// <see cref="global::log4net.ILog.IsWarnEnabled"/>
        /// </summary>
        /// <returns>True if warn logging is enabled.</returns>
        public bool IsWarnEnabled
        {
            get { return _innerLog.IsWarnEnabled; }
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.Warn(object, Exception)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">An option exception to log.</param>
        public void Warn(object message, Exception exception)
        {
            _innerLog.Warn(message, exception);
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.Warn(object)"/>
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void Warn(object message)
        {
            _innerLog.Warn(message);
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.WarnFormat(IFormatProvider, string, object[])"/>
        /// </summary>
        /// <param name="provider">Format provider to use.</param>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            _innerLog.WarnFormat(provider, format, args);
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.WarnFormat(string, object, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg2">Argument 2 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            _innerLog.WarnFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.WarnFormat(string, object, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg1">Argument 1 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void WarnFormat(string format, object arg0, object arg1)
        {
            _innerLog.WarnFormat(format, arg0, arg1);
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.WarnFormat(string, object)"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="arg0">Argument 0 following <see cref="string.Format(string, object[])"/> convention.</param>
        public void WarnFormat(string format, object arg0)
        {
            _innerLog.WarnFormat(format, arg0);
        }

        /// <summary>
        /// This method is called when a warning message is to be logged.
        /// <see cref="global::log4net.ILog.WarnFormat(string, object[])"/>
        /// </summary>
        /// <param name="format">Format string following <see cref="string.Format(string, object[])"/> convention.</param>
        /// <param name="args">Arguments following <see cref="string.Format(string, object[])"/> convention.</param>
        public void WarnFormat(string format, params object[] args)
        {
            _innerLog.WarnFormat(format, args);
        }

        /// <summary>
        /// Stops the timer first, then adds its duration to the message and always logs the result
        /// at INFO level.
        /// </summary>
        private void LogDuration(Guid timerId, object message, Exception exception)
        {
            // The timer is stopped before the message is converted, so conversion time is not
            // counted in the duration.
            var duration = StopTimer(timerId);

            // When GetLogData returns a string-keyed dictionary, its fields become top-level and
            // "duration" is added beside them; otherwise the data is wrapped under "message".
            var logData = Diagnostics.log4net.DiagnosticsLayout.GetLogData(message);
            var messageBag = logData as IDictionary<string, object>;

            if (messageBag != null)
            {
                // This overwrites any "duration" key the message already had.
                messageBag["duration"] = duration;
            }
            else
            {
                // For example, a 15 ms timer logged with a plain message "done" gives { duration:
                // 15, message: "done" }.
                messageBag = new Dictionary<string, object>();
                messageBag["duration"] = duration;
                messageBag["message"] = logData;
            }

            /* Always log duration at INFO level. */
            Info(messageBag, exception);
        }
    }
}
