/*
 * Declares a disposable sink for named metric values, such as counts, gauges, timers, sets and
 * calendargrams, plus a settable Namespace.
 */
using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    public interface IMetricsLog : IDisposable
    {
        /// <summary>
        /// Omitting count passes 1 for each call.
        /// </summary>
        void Count(string name, int count = 1);
        void Gauge(string name, int value);
        void Timer(string name, int milliseconds);
        void Timer(string name, long milliseconds);
        void Set(string name, int value);
        void Calendargram(string name, string value, string period);
        void Calendargram(string name, int value, string period);
        void Raw(string name, int value, long? epoch = null);
        string Namespace { get; set; }
    }

}
