namespace Autodesk.Dorvanex.Diagnostics
{
    using System;

    using System.Diagnostics;

    /// <summary>
    /// Represents an specialized stop watch that supports "timing" and reporting on itself via logging facilities.
    /// </summary>
    public class LogTimer : IDisposable
    {
        #region Parameterized Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LogTimer"/> class using the <see href="Diagnostics.LogItem.Properties" /> collection under
        /// the key "duration" to record the time on <see href="Diagnostics.LogItem"/>.
        /// </summary>
        /// <param name="item">The log item to receive the timer duration</param>
        public LogTimer(LogItem item) :
            this(item, key: "duration") { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogTimer"/> class and records the time on the given <see href="Diagnostics.LogItem.Properties" /> <see href="Diagnostics.LogItem" /> under
        /// the specified <paramref name="key" />
        /// </summary>
        /// <param name="item">The log item to receive the timer duration</param>
        /// <param name="key">The log item key to write to</param>
        public LogTimer(LogItem item, string key) :
            this(item, key, null, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogTimer"/> class and records the time on the given <see href="IMetricsLog" /> under
        /// the specified <paramref name="metricName" />
        /// </summary>
        /// <param name="metricsLog">The metrics log to recorder the timer duration in</param>
        /// <param name="metricName">The metric name write to</param>
        public LogTimer(IMetricsLog metricsLog, string metricName) :
            this(null, null, metricsLog, metricName) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogTimer"/> class and records the duration
        /// on the given <paramref name="item" /> at the <paramref name="key" /> and in the given
        /// <paramref name="metrics"/> under the specified metric name
        /// </summary>
        /// <param name="item">The diagnostic log item to record the duration in</param>
        /// <param name="key">The key in the diagnostic log item where the time will be recorded</param>
        /// <param name="metrics">The metrics log to record the duration in</param>
        /// <param name="metricName">The metric name to write the time to</param>
        public LogTimer(LogItem item, string key, IMetricsLog metrics, string metricName)
        {
            // Any of these may be null. Record skips a null item or metrics log, so the
            // single-destination constructors pass nulls.
            this._item = item;
            this._key = key;
            this._metrics = metrics;
            this._metricName = metricName;
            // The timer runs from its creation, so a using block around work needs no Start call.
            this._sw.Start();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a <see cref="TimeSpan"/> instance representing the total elapsed
        /// time for the timer, including any time elapsed after this property is read.
        /// </summary>
        public TimeSpan Elapsed
        {
            // The stopwatch keeps running while it is read, so successive reads grow until Stop or
            // Dispose.
            get { return this._sw.Elapsed; }
        }

        /// <summary>
        /// Gets the total elapsed time measured by the current instance, in milliseconds.
        /// </summary>
        public long ElapsedMilliseconds
        {
            get { return this._sw.ElapsedMilliseconds; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts, or resumes, measuring elapsed time for an interval. 
        /// </summary>
        public void Start()
        {
            // Calling Start on a running timer has no effect. After Stop, it resumes and adds to
            // the elapsed time.
            this._sw.Start();
        }

        /// <summary>
        /// Stops time interval measurement.
        /// </summary>
        public void Stop()
        {
            this._sw.Stop();
        }

        /// <summary>
        /// Records the current timer on any destinations (<see href="Diagnostics.LogItem" />, <see href="IMetricsLog" />)
        /// </summary>
        public void Record()
        {
            // Only the first Record writes; later calls, including the one from Dispose, do
            // nothing until Reset.
            if (_alreadyRecorded)
                return;
            
            // prefer to use this rather than the "SetDuration" method from LogItemBaseExtensions to have a better overall coverage
            // in case the client hasn't yet used the extensions method to explicitly initialize the duration field (key).
            if (this._item != null)
            {
                // This does not stop the clock. Recording while the timer runs stores the value at
                // that moment and leaves later time unreported.
                this._item.Properties[this._key] = this._sw.ElapsedMilliseconds;
            }
            
            if (this._metrics != null)
            {
                // Milliseconds are passed as a long, so the long overload of Timer is used.
                this._metrics.Timer(this._metricName, this._sw.ElapsedMilliseconds);
            }
            _alreadyRecorded = true;
        }

        /// <summary>
        /// Stops time interval measurement, resets the elapsed time to zero,
        /// and clears the recorded status.
        /// </summary>
        public void Reset()
        {
            // Clearing the flag lets the same timer record again into the same destinations after
            // a new Start.
            this._sw.Reset();
            this._alreadyRecorded = false;
        }

        /// <summary>
        /// Stops the timer, writes the elapsed measurements and releases any resources
        /// </summary>
        public void Dispose()
        {
            // make sure we stop
            _sw.Stop();

            // record the elapsed time to our underlying log item
            this.Record();

            // The class has no finalizer, so this call has no effect on collection here.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Data Members
        private LogItem _item;
        private string _key;
        private string _metricName;
        private IMetricsLog _metrics;
        private Stopwatch _sw = new Stopwatch();
        private bool _alreadyRecorded = false;
        #endregion
    }
}
