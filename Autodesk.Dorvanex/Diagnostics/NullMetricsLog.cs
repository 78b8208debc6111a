namespace Autodesk.Dorvanex.Diagnostics
{
    using System;

    /// <summary>
    /// Represents an implementation of <see cref="IMetricsLog"/> where nothing is logged.
    /// Used commonly by null object pattern.
    /// </summary>
    public class NullMetricsLog : IMetricsLog, IDisposable
    {
        /// <summary>
        /// The static singleton NullMetricslog instance. It is not required to construct a separate
        /// instance of a <see cref="NullMetricsLog"/> object.
        /// </summary>
        public static readonly NullMetricsLog Log = new NullMetricsLog();

        /// <summary>
        /// Gets or sets the metrics log namespace. By default, this class name is the
        /// metrics namespace for every <see cref="NullMetricsLog"/> instance.
        /// </summary>
        public string Namespace
        {
            // The setter ignores the value, so Namespace always reads "NullMetricsLog".
            get { return this.GetType().Name; }
            set { }
        }

        /// <summary>
        /// Writes a metric that is a count to the log.
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="count">The amount to increment.</param>
        public void Count(string name, int count = 1)
        {
        }

        /// <summary>
        /// Writes a metric that is a gauge to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="value">The value to log.</param>
        public void Gauge(string name, int value)
        {
        }

        /// <summary>
        /// Writes a metric that is a timer to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="milliseconds">The amount of time that has elapsed.</param>
        public void Timer(string name, int milliseconds)
        {
        }

        /// <summary>
        /// Writes a metric that is a timer to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="milliseconds">The amount of time that has elapsed.</param>
        public void Timer(string name, long milliseconds)
        {
        }

        /// <summary>
        /// Writes a metric that is a set value to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="value">The value to log.</param>
        public void Set(string name, int value)
        {
        }

        /// <summary>
        /// Writes a metric that is a calendargram to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="value">The value to log.</param>
        /// <param name="period">The period to log.</param>
        public void Calendargram(string name, string value, string period)
        {
        }

        /// <summary>
        /// Writes a metric that is a calendargram to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="value">The value to log.</param>
        /// <param name="period">The period to log.</param>
        public void Calendargram(string name, int value, string period)
        {
        }

        /// <summary>
        /// Writes a metric that is a raw to the log
        /// </summary>
        /// <remarks>
        /// This is a no-op implementation (<see href="NullMetricsLog"/>)
        /// </remarks>
        /// <param name="name">The name of the metric.</param>
        /// <param name="value">The value to log.</param>
        /// <param name="epoch">The epoch timestamp to log.</param>
        public void Raw(string name, int value, long? epoch = null)
        {
        }

        /// <summary>
        /// Performs no dispose action.
        /// </summary>
        public void Dispose()
        {
        }

    }
}
