/*
 * Turns an exception into indented text. The output is a header line with type, message and
 * source, then the stack trace, then public instance properties found by reflection, then inner
 * exceptions one tab deeper. DescribeException recurses over inner exceptions. DescribeProperties
 * recurses into object-valued properties and tracks the chain of objects above it to stop at
 * cycles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// Render exception object
    /// </summary>
    public static class ExceptionRenderer
    {
        /// <summary>Renders the specified exception</summary>
        /// <param name="e">The exception to render</param>
        /// <returns>The exception rendered as a string</returns>
        public static string DescribeException(Exception e)
        {
            var result = new StringBuilder();
            DescribeException(result, string.Empty, 0, e);
            // Trim drops the newlines left after the last block.
            return result.ToString().Trim();
        }
        
        /// <summary>
        /// level sets the number of leading tabs; start prefixes the type name and is "Inner " for
        /// nested exceptions.
        /// </summary>
        private static void DescribeException(StringBuilder builder, string start, int level, Exception e)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < level; ++i)
            {
                sb.Append("\t");
            }

            // Example at level 1 for an InvalidOperationException "bad" with an empty Source:
            // "\tInner InvalidOperationException: bad from <no source>". The next line is one tab
            // followed by the stack trace, which is empty for an exception that was never thrown.
            builder.Append(string.Format("{0}{1}{2}: {3} from {4}" + Environment.NewLine + "{5}{6}", sb, start, e.GetType().Name, e.Message, string.IsNullOrEmpty(e.Source) ? "<no source>" : e.Source, sb, e.StackTrace));

            builder.Append(Environment.NewLine);

            // get exception properties
            DescribeProperties(builder, level, e, Enumerable.Empty<object>());

            // All inner exceptions are listed only for aggregates with two or more. With exactly
            // one, InnerException returns that same exception, so the else branch prints it.
            if (e is AggregateException && (e as AggregateException).InnerExceptions.Count > 1)
            {
                builder.Append(sb + "Inner exceptions:" + Environment.NewLine);
                foreach (var iex in (e as AggregateException).InnerExceptions)
                {
                    DescribeException(builder, "Inner ", level + 1, iex);
                    builder.Append(Environment.NewLine);
                }
            }
            else if (e.InnerException != null)
            {
                DescribeException(builder, "Inner ", level + 1, e.InnerException);
            }
        }

        private static void DescribeProperties(StringBuilder builder, int level, object obj, IEnumerable<object> ancestors)
        {
            var type = obj.GetType();
            // The objects being described on the way down to this one, which ends a cycle.
            var path = ancestors.Concat(new[] { obj });
            var sb = new StringBuilder();

            for (var i = 0; i < level; ++i)
            {
                sb.Append("\t");
            }

            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
            {
                // skip the exception crap from inspection
                if(obj is Exception && (pi.Name == "Source" || pi.Name == "Message" || pi.Name == "StackTrace" || pi.Name == "InnerException"))
                {
                    continue;
                }

                // Skips collection-typed and reflection-member properties, for example Data (an
                // IDictionary, which extends ICollection) and TargetSite (a MethodBase).
                if (pi.PropertyType.GetInterfaces().Contains(typeof(ICollection)) ||
                    pi.PropertyType.IsSubclassOf(typeof(MemberInfo)))
                {
                    continue;                    
                }
                else if (pi.PropertyType.IsValueType)
                {
                    var v = pi.GetValue(obj);
                    // An HResult equal to this exact value is left out; any other HResult prints.
                    if (pi.Name == "HResult" && v is int && (int)v == unchecked((int)0x80131500))
                    {
                        continue;
                    }

                    builder.AppendFormat("{0}{1}: {2}" + Environment.NewLine, sb, pi.Name, v);
                }
                else if (pi.PropertyType == typeof(string))
                {
                    var v = (string)pi.GetValue(obj);
                    // Null or empty strings print nothing.
                    if (!string.IsNullOrEmpty(v))
                    {
                        builder.AppendFormat("{0}{1}: {2}" + Environment.NewLine, sb, pi.Name, v);
                    }
                }
                else
                {
                    // Other reference-typed values are described into a scratch builder one tab
                    // deeper. Their name line and body are appended only after that finishes.
                    var sbTmp = new StringBuilder();
                    var exceptionOccurred = true;
                    try
                    {
                        var mi = pi.GetGetMethod(true);
                        // A property with no getter leaves exceptionOccurred true and prints the
                        // "Skipped" line.
                        if (mi != null)
                        {
                            var v = mi.Invoke(obj, null);
                            // A null value, or one already being described further up (a cycle),
                            // prints nothing but still counts as success.
                            if (v != null && !path.Any(a => ReferenceEquals(a, v)))
                            {
                                DescribeProperties(sbTmp, level + 1, v, path);
                                builder.AppendFormat("{0}{1}: " + Environment.NewLine, sb, pi.Name).Append(sbTmp);
                            }
                            exceptionOccurred = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Catches failures from the getter, which Invoke wraps, and failures while
                        // describing nested properties. The partial scratch text is then
                        // discarded.
                        exceptionOccurred = true;
                    }
                    if (exceptionOccurred)
                    {
                        builder.AppendFormat("{0}{1}: Skipped due to failure to get property data" + Environment.NewLine, sb, pi.Name);
                    }
                }
            }

        }

    }
}
