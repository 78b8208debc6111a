namespace Autodesk.Dorvanex.Diagnostics
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an individual log entry (single diagnostic, audit or accounting event), including optional routing behaviors.
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// The globally properties dictionary
        /// </summary>
        public static IDictionary<string, object> GlobalProperties { get; private set; }

        /// <summary>
        /// One process-wide dictionary shared by every LogItem. A concurrent dictionary lets
        /// threads add entries while others read CompleteProperties.
        /// </summary>
        static LogItem()
        {
            // Global entries are never copied into Properties; they are only merged on read
            // through CompleteProperties.
            GlobalProperties = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogItem"/> class.
        /// </summary>
        public LogItem()
        {
            // Setup properties collection
            Properties = new ConcurrentDictionary<string, object>();

            // Pre-initialize any "required" properties to default values
            Reset();
        }

        #region Properties

        /// <summary>
        /// Gets the collection of properties.
        /// </summary>
        public IDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Gets a complete collection of properties, from LogItem and GlobalProperties
        /// </summary>
        public IDictionary<string, object> CompleteProperties
        {
            // A new dictionary is built on every read, so edits to the result do not affect the
            // item or the global properties.
            get
            {
                // Local values win. For example, local {a=1} with global {a=2, b=3} gives {a=1,
                // b=3}.
                var localKeys = this.Properties.Select(x => x.Key).ToList();

                return this.Properties
                    .Concat(LogItem.GlobalProperties.Where(x => !localKeys.Contains(x.Key)))
                    .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tests for the existence of ALL of the given enumerable of field keys in the
        /// <see cref="Properties" />.
        /// </summary>
        /// <remarks>While this is only a quick key existence check, performance may vary with
        /// collection size and collection main thread usage.</remarks>
        /// <param name="fields">The field keys to test for.</param>
        /// <returns>Indicates whether or not all of the fields are present.</returns>
        public bool ContainsFields(IEnumerable<string> fields)
        {
            // Every key is checked against the merged view, so a field present only in
            // GlobalProperties still counts. Each key rebuilds CompleteProperties, and an empty
            // list returns true.
            Guard.IsNull(fields, "fields");

            return fields.All(x => this.CompleteProperties.ContainsKey(x));
        }

        /// <summary>
        /// Retrieves a property value
        /// </summary>
        /// <typeparam name="T">The kind of object to retrieve</typeparam>
        /// <param name="key">The key at which to search</param>
        /// <returns>An instance of the found object, if it could be found</returns>
        public T GetProperty<T>(string key)
        {
            // Only local Properties are searched, so global values are invisible here. A missing
            // key returns default(T). A value of a different type throws InvalidCastException,
            // because the cast is applied only to a matching entry.
            return this.Properties
                .Where(x => x.Key.Equals(key))
                .Select(x => (T)x.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Sets a custom property.
        /// </summary>
        /// <param name="key">The unique name for the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="overwrite">A value indicating whether or not to overwrite the property if it already exists</param>
        public void SetProperty(string key, object value, bool overwrite)
        {
            // Besides overwrite, an absent key or one that holds the "N.A" placeholder can be
            // written. A placeholder never blocks a later non-overwriting set.
            if (overwrite || !Properties.ContainsKey(key) || ("N.A").Equals(Properties[key]))
            {
                // A null value is stored as "N.A", which keeps the key present and still
                // replaceable by non-overwriting sets.
                Properties[key] = value ?? "N.A";
            }
        }
        #endregion

        /// <summary>
        /// Clear the log item and resets the required properties to their default values
        /// </summary>
        public void Reset()
        {
            // Reset (clear) the underlying properties
            this.Properties.Clear();

            // Set some default values for the new log item
            this.SetApiLevel(ApiLevel.Primary, true);
            // Reset clears everything first, so these defaults are the only keys a new or reset
            // item holds. The start time is the moment of the reset.
            this.SetApiScope(ApiScope.F, true);
            this.SetStartTime(DateTime.UtcNow, true);
            // This is stored as "1.0.0", because SetVersion writes only major.minor.build.
            this.SetVersion(new Version(1, 0, 0), true);
        }
    }
}
