/*
 * Turns method arguments and return values into short log text. Each value becomes a type
 * description and a value text; collections other than strings show their size in the type text
 * where it is known and at most three element values, and single values use their ToString, with
 * dates and dictionary entries handled separately.
 */
using System;
using System.Text;
using System.Collections;
using System.Globalization;

namespace Autodesk.Social.Core.Implementation.Logging
{
    public class ArgumentFormatter : IArgumentFormatter
    {
        private const int _MAX_ELEMENTS_TO_LOG = 3;

        /// <summary>
        /// Example: arguments {5, null, "a"} give " [arg0(System.Int32)=5] [arg1=null]
        /// [arg2(System.String)=a]"; a null or empty array gives an empty string.
        /// </summary>
        public string GetArgumentLogOutput(object[] arguments)
        {
            var argumentOutput = new StringBuilder();
            if (arguments != null && arguments.Length > 0)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    // Nulls are written without a type, unlike GetOutputDataForObject, which would
                    // report <null> for both parts.
                    if (arguments[i] == null)
                    {
                        argumentOutput.AppendFormat(" [arg{0}=null]", i);
                        continue;
                    }
                    _AppendArgumentValueToOutput(argumentOutput, arguments, i);
                }
            }
            return argumentOutput.ToString();
        }

        /// <summary>
        /// Example: new List&lt;int&gt;{1,2,3,4} gives type
        /// "System.Collections.Generic.List`1[System.Int32][nbElems=4]" and value "{ 1, 2, 3, ...
        /// }".
        /// </summary>
        public OutputData GetOutputDataForObject(object argument)
        {
            if (argument == null)
            {
                return new OutputData
                {
                    OutputType = "<null>",
                    OutputValue = "<null>"
                };
            }

            OutputData outputData = new OutputData();

            Type type = argument.GetType();

            // yes, this does get the char array out of a string, see
            // http://msdn.microsoft.com/en-us/library/system.string.getenumerator.aspx
            IEnumerable enumerable = argument as IEnumerable;
            // Strings are enumerable but are kept out of this branch so they print as text rather
            // than as a list of chars.
            if (!(argument is string) && enumerable != null)
            {
                int elementCount;
                outputData.OutputType = _GetEnumerableArgType(type, argument, out elementCount);
                outputData.OutputValue = _GetEnumerableArgumentValues(enumerable, elementCount);
            }
            else
            {
                outputData.OutputValue = _GetValue(argument);
                outputData.OutputType = type.ToString();
            }

            return outputData;
        }

        private void _AppendArgumentValueToOutput(StringBuilder argumentOutput, object[] arguments, int argNum)
        {
            object argument = arguments[argNum];

            OutputData outputData = GetOutputDataForObject(argument);

            argumentOutput.AppendFormat(
                " [arg{0}({1})={2}]", argNum, outputData.OutputType, outputData.OutputValue);
        }

        private static string _GetEnumerableArgType(Type enumerableType, object value, out int count)
        {
            // The count stays 3 when the size is unknown (multi-rank arrays, non-ICollection
            // sequences); it appears only in the type text. Example: int[5] gives "System.Int32[5]".
            count = 3;
            string type;
            if (enumerableType.IsArray)
            {
                // Only single-dimension arrays report a length; int[2,3] gives
                // "System.Int32[rank=2]".
                int rank = enumerableType.GetArrayRank();
                Type childType = enumerableType.GetElementType();
                if (rank == 1)
                {
                    Array array = (Array)value;
                    count = array.Length;

                    type = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", childType, count);
                }
                else
                {
                    type = String.Format(CultureInfo.InvariantCulture, "{0}[rank={1}]", childType, rank);
                }
            }
            else
            {
                ICollection collection = value as ICollection;
                if (collection != null)
                {
                    count = collection.Count;
                    type = string.Format(CultureInfo.InvariantCulture, "{0}[nbElems={1}]", enumerableType, count);
                }
                else
                {
                    // A sequence without ICollection, such as an iterator, is not counted here, so
                    // listing its values later reads no more than four of its elements.
                    type = enumerableType.ToString();
                }
            }

            return type;
        }

        /// <summary>
        /// Example: {1,2,3,4,5} gives "{ 1, 2, 3, ... }", {1,2} gives "{ 1, 2 }", and an empty
        /// collection gives "{  }", whatever the count; the "..." shows that elements were left out.
        /// </summary>
        private static string _GetEnumerableArgumentValues(IEnumerable enumerable, int nbElemsInCollection)
        {
            var sb = new StringBuilder();
            sb.Append("{ ");

            int nbElementsLogged = 0;
            foreach (object element in enumerable)
            {
                if (nbElementsLogged > 0)
                {
                    sb.Append(", ");
                }

                // The separator is written before this check, so the fourth element yields ", ..."
                // and stops the loop without printing it.
                if (nbElementsLogged == _MAX_ELEMENTS_TO_LOG)
                {
                    sb.Append("...");
                    break;
                }

                sb.Append(_GetValue(element));

                nbElementsLogged++;
            }

            sb.Append(" }");

            return sb.ToString();
        }

        private static string _GetValue(object item)
        {
            if (item == null)
            {
                return "<null>";
            }

            if (item is DateTime)
            {
                // Only the date is kept, in the current culture's short format; the time of day is
                // dropped.
                return ((DateTime)item).ToShortDateString();
            }

            // Non-generic dictionaries such as Hashtable enumerate DictionaryEntry values, which
            // would otherwise print as the type name; here each shows as key=value.
            if (item is DictionaryEntry)
            {
                DictionaryEntry entry = (DictionaryEntry)item;
                return string.Format(CultureInfo.InvariantCulture, "{0}={1}", entry.Key, entry.Value);
            }

            // Everything else uses its own ToString, so numbers and similar values follow the
            // current culture.
            return item.ToString();
        }

    }
}
