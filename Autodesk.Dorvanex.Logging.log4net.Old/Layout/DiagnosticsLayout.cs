using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using log4net.Core;
using log4net.Layout;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Logging.log4net.Old.Layout
{
    /// <summary>
    /// Writes each logging event as a single JSON object followed by a newline, so a log file holds
    /// one event per line.
    /// </summary>
    public class DiagnosticsLayout : LayoutSkeleton
    {
        private List<string> _treatedAsString;

        public DiagnosticsLayout()
        {
            this.IgnoresException = false; /* Tell log4net that we want to format exception bodies
                                            * ourselves. */
        }

        public override void ActivateOptions()
        {
        }

        public string TreatedAsString
        {
            get
            {
                // An empty list reads back as null, the same as never having been set.
                if (_treatedAsString == null || _treatedAsString.Count == 0)
                {
                    return null;
                }

                return string.Join(",", _treatedAsString);
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    _treatedAsString = null;
                    return;
                }

                // A value of "A, ,B" keeps "A", " " and "B" here; the blank entry survives the
                // split and trims to an empty name, which matches no type.
                var names = value.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                var trimmedNames = names.Select(s => s.Trim());
                _treatedAsString = new List<string>(trimmedNames);
            }
        }

        public override string ContentType
        {
            get { return "application/json"; }
        }

        public override void Format(TextWriter writer, LoggingEvent loggingEvent)
        {
            // Keys are written in insertion order, and later steps overwrite earlier ones with the
            // same key, so the order of the calls below decides which value wins.
            var dict = new Dictionary<string, object>();
            AddDefaultProperties(loggingEvent, dict);
            AddLoggingEvent(loggingEvent, dict);

            var json = JsonConvert.SerializeObject(dict);

            /* This ensures that we end the last line with a newline. This means that if more
             * interesting formatting is ever added to this layout, all of the formatting won't
             * have to be pushed one line down. */
            writer.Write(json + "\n");
        }

        private void AddDefaultProperties(LoggingEvent loggingEvent, Dictionary<string, object> dict)
        {
            // Timestamps are always converted to UTC, so events from machines in different time
            // zones sort consistently.
            dict["timestamp"] = loggingEvent.TimeStamp.ToUniversalTime();
            dict["level"] = loggingEvent.Level.DisplayName;
            dict["logger"] = loggingEvent.LoggerName;
        }

        private void AddLoggingEvent(LoggingEvent loggingEvent, Dictionary<string, object> dict)
        {
            // Properties are added first, so a message dictionary or an exception can overwrite a
            // context property with the same key.
            AddLoggingEventProperties(loggingEvent.GetProperties(), dict);
            AddMessageObjectProperties(loggingEvent.MessageObject, dict);
            AddExceptionObjectProperties(loggingEvent.ExceptionObject, dict);
        }

        private void AddLoggingEventProperties(global::log4net.Util.PropertiesDictionary propertiesDictionary, Dictionary<string, object> dict)
        {
            // A property named the same as timestamp, level or logger replaces that field.
            foreach (DictionaryEntry pair in propertiesDictionary)
            {
                // pair.Key.ToString() throws on a null key before the null check below can see it.
                var key = pair.Key.ToString();

                /* Skip log4net specific properties. */
                if (key == null || key.StartsWith("log4net:"))
                {
                    continue;
                }

                dict[key] = pair.Value;
            }
        }

        /// <summary>
        /// Only the exception type name and its log data are written; the exception message and
        /// stack trace are written only if GetLogData includes them.
        /// </summary>
        private void AddExceptionObjectProperties(Exception ex, Dictionary<string, object> dict)
        {
            if (ex == null)
            {
                return;
            }

            dict["exception"] = ex.GetType().Name;
            dict["data"] = Diagnostics.log4net.DiagnosticsLayout.GetLogData(ex);
        }

        private void AddMessageObjectProperties(object message, Dictionary<string, object> dict)
        {
            if (message == null)
            {
                return;
            }

            // Types named in TreatedAsString are written through ToString, which skips both the
            // dictionary expansion and GetLogData.
            if (TreatAsString(message))
            {
                dict["message"] = message.ToString();
                return;
            }

            /* If the MessageObject is an IDictionary, treat it as a bag of properties and add each
             * key/value pair to our dictionary. */
            var dictionary = message as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry pair in dictionary)
                {
                    // Each key of the message dictionary becomes a top-level JSON field and may
                    // overwrite timestamp, level, logger or a context property.
                    dict[pair.Key.ToString()] = pair.Value;
                }
            }
            /* If it's not an IDictionary, create a "message" property on our dictionary and insert
             * the MessageObject into it as the value. */
            else
            {
                dict["message"] = Diagnostics.log4net.DiagnosticsLayout.GetLogData(message);
            }
        }

        /// <summary>
        /// Matching uses the full type name, with namespace and case exact; a short name such as
        /// "Guid" never matches "System.Guid".
        /// </summary>
        private bool TreatAsString(object message)
        {
            if (_treatedAsString != null)
            {
                var fulltype = message.GetType().FullName;
                return _treatedAsString.Contains(fulltype);
            }

            return false;
        }
    }
}
