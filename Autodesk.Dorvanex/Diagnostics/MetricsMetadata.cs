namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Provides access to properties associated to a <see cref="IMetricsLog" /> instance.
    /// </summary>
    public class MetricsMetadata : IMetricsMetadata
    {
        /// <summary>
        /// Gets or sets the metrics log name
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when setting to a null value</exception>
        /// <exception cref="System.ArgumentException">Thrown when setting to a null, empty or whitespace string</exception>
        /// <value>
        /// The metrics name Defaults value is "dorvanex".
        /// </value>
        public string Name
        {
            // This is never null. It starts at "dorvanex", and the setter rejects blank values.
            get
            {
                return _name;
            }
            set
            {
                // Null throws ArgumentNullException; empty or whitespace throws ArgumentException.
                // In either case the previous name is kept.
                Guard.IsNullOrWhiteSpace(value, "metrics name");

                _name = value;
            }
        }

        private string _name = "dorvanex";
    }
}
