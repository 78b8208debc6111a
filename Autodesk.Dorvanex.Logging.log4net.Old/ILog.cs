namespace Autodesk.Dorvanex.Logging
{
    using System;

    /// <summary>
    /// A logger with per-thread context properties and timers, on top of the five levels of
    /// <see cref="Autodesk.Dorvanex.Diagnostics.ILog"/>. Implemented by
    /// <see cref="Autodesk.Dorvanex.Logging.log4net.Old.Log"/>.
    /// </summary>
    public interface ILog : Autodesk.Dorvanex.Diagnostics.ILog
    {
        void AddContextProperty(string name, object value);
        void RemoveContextProperty(string name);

        Guid StartTimer();
        long StopTimer(Guid timerId);
        void ResetTimer(Guid timerId);

        void Duration(Guid timerId, object message, Exception exception);
        void Duration(Guid timerId, object message);
        void DurationFormat(Guid timerId, IFormatProvider provider, string format, params object[] args);
        void DurationFormat(Guid timerId, string format, object arg0, object arg1, object arg2);
        void DurationFormat(Guid timerId, string format, object arg0, object arg1);
        void DurationFormat(Guid timerId, string format, object arg0);
        void DurationFormat(Guid timerId, string format, params object[] args);
    }
}
