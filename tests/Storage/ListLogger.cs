using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Tests.Storage
{
    /// <summary>A logger that keeps what it is given, formatted by the caller's formatter as real loggers do.</summary>
    public class ListLogger : ILogger
    {
        public readonly List<(LogLevel Level, string Message, Exception Exception)> Entries = new List<(LogLevel, string, Exception)>();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var message = formatter(state, exception);
            lock (Entries)
            {
                Entries.Add((logLevel, message, exception));
            }
        }
    }
}
