using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using log4net.Core;
using log4net.Layout;
using Autodesk.Dorvanex.Diagnostics.log4net;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;
using log4net.Util;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Diagnostics.log4net
{
    /// <summary>
    /// Generates JSON records for log4net events.
    /// </summary>
    public class DiagnosticsLayout : LayoutSkeleton
    {
        /// <summary>
        /// Null means no type is rendered through ToString; the setter stores null for a blank list
        /// so TreatAsString can skip the lookup.
        /// </summary>
        List<string> _treatedAsString = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsLayout"/> class.
        /// </summary>
        public DiagnosticsLayout()
        {
            // False tells log4net that this layout writes the exception itself, so appenders do
            // not append the exception text after the JSON line.
            IgnoresException = false;
        }

        /// <summary>
        /// Called by log4net before writing the first message.
        /// </summary>
        public override void ActivateOptions()
        {
        }

        /// <summary>
        /// Set comma delimited list of types that should be stored as string rather than an object
        /// </summary>
        public String TreatedAsString
        {
            get
            {
                // An empty list reads back as null, the same as never having been set.
                if (_treatedAsString == null || _treatedAsString.Count == 0)
                {
                    return null;
                }
                else
                {
                    return String.Join(",", _treatedAsString);
                }
            }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    _treatedAsString = null;
                }
                else
                {
                    // "A, ,B" yields "A" and "B" after trimming, but also an empty entry from the
                    // whitespace-only item; matching is against full type names and is
                    // case-sensitive.
                    string[] split = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var v = split.Select(s => s.Trim());
                    _treatedAsString = new List<string>(v);
                }
            }
        }

        /// <summary>
        /// The content type output by this layout. Always "application/json".
        /// </summary>
        /// <value>The content type output by this layout.</value>
        /// <remarks>
        /// <para>
        /// As this is the json format, the value is always the constant "application/json".
        /// </para>
        /// </remarks>
        public override String ContentType
        {
            get
            {
                return "application/json";
            }
        }

        /// <summary>
        /// Formats a LoggingEvent as a json string using the JSON.NET NuGet Package
        /// </summary>
        /// <param name="writer">The TextWriter to output to.</param>
        /// <param name="loggingEvent">The logging event to write.</param>
        public override void Format(TextWriter writer, LoggingEvent loggingEvent)
        {
            String s = null;

            // A LogItem message bypasses the timestamp, level and logger fields entirely; only its
            // CompleteProperties are written.
            LogItem li = loggingEvent.MessageObject as LogItem;

            if (li != null)
            {
                s = JsonConvert.SerializeObject(li.CompleteProperties);
            }
            else
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                
                AddLoggingEvent(loggingEvent, dict);
                
                // The log path and name values are placed in log4net global properties for the
                // embedded configuration, so they would otherwise appear in every record.
                dict.Remove(Keys.AnalyticsLogName);
                dict.Remove(Keys.AnalyticsLogPath);
                dict.Remove(Keys.DiagnosticsLogName);
                dict.Remove(Keys.DiagnosticsLogPath);

                s = JsonConvert.SerializeObject(dict);
            }

            // Exactly one JSON object per line, which line-oriented readers rely on.
            writer.WriteLine(s);
        }


        private void AddLoggingEvent(LoggingEvent loggingEvent, Dictionary<string, object> dict)
        {
            // The timestamp is converted to UTC so records from different time zones compare
            // directly.
            dict[Keys.Timestamp] = loggingEvent.TimeStamp.ToUniversalTime();
            dict[Keys.Level] = loggingEvent.Level.DisplayName;
            dict[Keys.Logger] = loggingEvent.LoggerName;

            // Order matters: event properties come first, then message and exception entries
            // overwrite any keys with the same name.
            AddLoggingEventProperties(loggingEvent.GetProperties(), dict);
            AddMessageObjectProperties(loggingEvent.MessageObject, dict);
            AddExceptionObjectProperties(loggingEvent.ExceptionObject, dict);
        }

        private void AddLoggingEventProperties(PropertiesDictionary propertiesDictionary, Dictionary<string, object> dict)
        {
            foreach (DictionaryEntry entry in propertiesDictionary)
            {
                // A property named the same as timestamp, level or logger replaces that field.
                string key = entry.Key.ToString();

                // Do not log log4net internal stuff
                if (key != null && !key.StartsWith("log4net:"))
                {
                    dict[key] = entry.Value;
                }
            }
        }

        private void AddExceptionObjectProperties(Exception ex, Dictionary<string, object> dict)
        {
            if (ex == null)
            {
                return;
            }

            // Only the exception type's short name and its reflected properties are written, not
            // the full type name.
            dict[Keys.Exception] = ex.GetType().Name;
            dict[Keys.Data] = GetLogData(ex);
        }

        private void AddMessageObjectProperties(object message, Dictionary<string, object> dict)
        {
            if (message == null)
            {
                return; 
            }
            else if (TreatAsString(message))
            {
                dict[Keys.Message] = message.ToString();
                return; 
            }

            // This is for logstash 'MessageObject'
            IDictionary dictionary = message as IDictionary;

            // A dictionary message is flattened into the top level of the record, so its keys can
            // replace timestamp, level or logger.
            if (dictionary != null)
            {
                foreach (DictionaryEntry de in dictionary)
                {
                    dict[de.Key.ToString()] = de.Value;
                }
            }
            else
            {
                dict[Keys.Message] = GetLogData(message);
            }
        }

        private bool TreatAsString(object message)
        {
            if (_treatedAsString != null)
            {
                String typeName = message.GetType().FullName;
                // Only an exact match on the runtime type's full name counts; base types and
                // interfaces are not considered.
                return _treatedAsString.Contains(typeName);
            }

            return false;
        }

        /// <summary>
        /// Returns the dictionary of properties for this type. If value is already a dictionary then it is passed back out
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Object GetLogData(Object value)
        {
            if (value == null)
            {
                return null;
            }

            // Strings, structs and enums are returned unchanged so JSON.NET writes them as plain
            // values rather than objects.
            if ((value is String) || (value.GetType().IsValueType || value.GetType().IsPrimitive || value.GetType().IsEnum))
            {
                return value;
            }

            var dictionary = new Dictionary<String, Object>();

            // If this is a dictionary already, then use it as is
            IDictionary valueDict = value as IDictionary;

            if (valueDict != null)
            {
                foreach (DictionaryEntry kvp in valueDict)
                {
                    // Keys are stringified; two keys with the same ToString result keep the later
                    // value.
                    dictionary[kvp.Key.ToString()] = kvp.Value;
                }
            }
            else
            {
                // Use reflection to push all of the properties
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(value))
                {
                    // Every property getter is invoked, so a getter that throws makes the whole
                    // Format call fail.
                    var val = descriptor.GetValue(value);
                    dictionary[descriptor.Name] = val;
                }
            }

            return dictionary;
        }
    }
}
