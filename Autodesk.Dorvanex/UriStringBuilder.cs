using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Extension methods that treat a dictionary of sets as a multi-valued map, as used for query
    /// components.
    /// </summary>
    public static class UriStringBuilderHashsetExtension
    {
        /// <summary>
        /// Creates the set for a new name on first use, so callers never see a missing key. Returns
        /// false when the value is already present for that name, since a set holds each value
        /// once.
        /// </summary>
        public static bool Add(this Dictionary<string, HashSet<string>> dict, string name, string value)
        {
            if (!dict.ContainsKey(name))
            {
                dict[name] = new HashSet<string>();
            }
            return dict[name].Add(value);
        }
    }

    /// <summary>
    ///     Represents a mutable Uri object, similar to a StringBuilder.
    /// </summary>
    /// <remarks>
    ///     Internally delegates to <see cref="System.UriBuilder" />.
    ///     See http://msdn.microsoft.com/en-us/library/system.uribuilder.aspx.
    /// </remarks>
    public class UriStringBuilder
    {
        /// <summary>
        /// Holds scheme, host and port only; path and query live in the fields below and are copied
        /// in just before output.
        /// </summary>
        private readonly UriBuilder _builder = new UriBuilder();
        private Dictionary<string, HashSet<string>> _query = new Dictionary<string, HashSet<string>>();
        private List<string> _path = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class.
        /// </summary>
        public UriStringBuilder()
        {
            // A bare builder starts as http so that output has a scheme even when only the host is
            // set later.
            _builder.Scheme = "http";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class. Parses the provided
        /// <paramref name="uri"/> to a URI <see cref="string"/> and delegates to
        /// <see cref="UriStringBuilder(string)"/>.
        /// </summary>
        /// <param name="uri">The <see cref="string">URI string</see> to initially contain.</param>
        public UriStringBuilder(Uri uri) : this(uri.ToString())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class. Parses the provided
        /// <paramref name="uri"/> and populates a new UriStringBuilder.
        /// </summary>
        /// <param name="uri">The <see cref="string">URI string</see> to initially contain.</param>
        public UriStringBuilder(string uri)
        {
            // Parsing goes through UriBuilder, so a string it rejects throws here. Path and query
            // go through the property setters so they are split into components at once.
            var builder = new UriBuilder(uri);
            _builder.Scheme = builder.Scheme;
            _builder.Host = builder.Host;
            _builder.Port = builder.Port;
            _builder.UserName = builder.UserName;
            _builder.Password = builder.Password;
            // The '#' is dropped because some UriBuilder versions add it again on set.
            _builder.Fragment = builder.Fragment.TrimStart('#');
            // UriBuilder gives "/" for an empty path, which parses to no components.
            Path = builder.Path;
            Query = builder.Query;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class. Populates its
        /// <c>Host</c> property with <paramref name="host"/> and its <c>Scheme</c> property with
        /// <paramref name="scheme"/>, and its <c>Port</c> property is automatically determined from
        /// <paramref name="scheme"/>. Delegates to <see cref="UriStringBuilder()"/>.
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        public UriStringBuilder(string scheme, string host) : this()
        {
            _builder.Scheme = scheme;
            _builder.Host = host;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class. Populates its
        /// <c>Host</c> property with <paramref name="host"/>, its <c>Scheme</c> property with
        /// <paramref name="scheme"/>, and its <c>Port</c> property with <paramref name="port"/>.
        /// Delegates to <see cref="UriStringBuilder(string, string)"/>.
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public UriStringBuilder(string scheme, string host, int port) : this(scheme, host)
        {
            _builder.Port = port;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class. Populates its
        /// <c>Host</c> property with <paramref name="host"/>, its <c>Scheme</c> property with
        /// <paramref name="scheme"/>, its <c>Port</c> property with <paramref name="port"/>, and its
        /// <c>Path</c> property with <paramref name="path"/>.
        /// Delegates to <see cref="UriStringBuilder(string, string, int)"/>.
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        public UriStringBuilder(string scheme, string host, int port, string path) : this(scheme, host, port)
        {
            Path = path;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriStringBuilder"/> class. Populates its
        /// <c>Host</c> property with <paramref name="host"/>, its <c>Scheme</c> property with
        /// <paramref name="scheme"/>, its <c>Port</c> property with <paramref name="port"/>, its
        /// <c>Path</c> property with <paramref name="path"/>, and its <c>Query</c> property with
        /// <paramref name="query"/>.
        /// Delegates to <see cref="UriStringBuilder(string, string, int, string)"/>.
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <param name="query"></param>
        public UriStringBuilder(string scheme, string host, int port, string path, string query) : this(scheme, host, port, path)
        {
            Query = query;
        }

        /// <summary>
        /// Gets or sets the scheme name of the URI.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The combination of <see cref="Scheme" /> and <see cref="Port" /> together must specify a
        /// valid URL combination. For example, if you specify a URL <see cref="Scheme" /> of "https:" you
        /// should specify the <see cref="Port" /> as 443, not as the default port 80.
        /// </para>
        /// <para>
        /// If you only set the <see cref="Port" /> property and then retrieve the complete URL
        /// information, an exception is thrown due to the scheme and port not matching.
        /// </para>
        /// </remarks>
        public string Scheme
        {
            get { return _builder.Scheme; }
            set { _builder.Scheme = value; }
        }

        /// <summary>
        /// Gets or sets the DNS host name or IP address of a server.
        /// </summary>
        public string Host
        {
            get { return _builder.Host; }
            set { _builder.Host = value; }
        }

        /// <summary>
        /// Gets or sets the TCP/IP port number for the URI.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The combination of <see cref="Scheme" /> and <see cref="Port" /> together must specify a
        /// valid URL combination. For example, if you specify a URL <see cref="Scheme" /> of "https:" you
        /// should specify the <see cref="Port" /> as 443, not as the default port 80.
        /// </para>
        /// <para>
        /// If you only set the <see cref="Port" /> property and then retrieve the complete URL
        /// information, an exception is thrown due to the scheme and port not matching.
        /// </para>
        /// </remarks>
        public int Port
        {
            get { return _builder.Port; }
            set { _builder.Port = value; }
        }

        /// <summary>
        /// Gets or sets the path to the resource referenced by the URI.
        /// </summary>
        public string Path
        {
            get { return CombinePathComponents(_path); }
            set
            {
                _path.Clear();
                // Replaces the list with a new one, so a list taken earlier from PathComponents no
                // longer tracks this builder.
                _path = ParsePath(value);
            }
        }

        /// <summary>
        /// Gets the Path and splits them into components.
        /// </summary>
        public List<string> PathComponents { get { return _path; } }

        /// <summary>
        /// Gets or sets specified query information from the URI.
        /// </summary>
        public string Query
        {
            get { return CombineQueryComponents(_query); }
            set
            {
                _query.Clear();
                // Replaces the dictionary with a new one, so an earlier QueryComponents reference
                // is detached from the builder.
                _query = ParseQuery(value);
            }
        }

        /// <summary>
        /// Gets the query string of the URI, split into key/value pairs.
        /// </summary>
        public Dictionary<string,HashSet<string>> QueryComponents { get { return _query; } }

        /// <summary>
        /// Combines all of the modified URI components into a single URI and returns the
        /// equivalent string equivalent.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Path and query are pushed into the inner builder only here, so the inner builder is
            // stale between calls.
            _builder.Path = Path;
            _builder.Query = Query;
            return _builder.ToString();
        }

        /// <summary>
        /// Combines all of the modified URI components into a single URI and returns the
        /// equivalent <c>System.Uri</c> reference.
        /// </summary>
        /// <returns>A <see cref="System.Uri"/> based on the current state of the builder.</returns>
        public Uri ToUri()
        {
            // Same sync as ToString; without it the Uri would carry an old path and query.
            _builder.Path = Path;
            _builder.Query = Query;
            return _builder.Uri;
        }

        #region Query Helpers
        /// <summary>
        /// Separates a path into a list of subpaths.
        /// </summary>
        /// <returns></returns>
        public static List<string> ParsePath(string path)
        {
            // Null, empty or whitespace gives an empty list, which later combines to a null path.
            if (string.IsNullOrWhiteSpace(path)) return new List<string>();

            // Remove any query, following an assumption that query starting char is '?'
            int qindex = path.IndexOf('?');
            // A '?' at index 0 is not stripped, so "?a=1" stays as one path component.
            if (qindex > 0) path = path.Substring(0, qindex);

            // Empty entries are dropped, so "//a///b/" gives ["a", "b"] and leading, trailing and
            // doubled slashes are lost.
            var subpaths = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return new List<string>(subpaths);
        }

        /// <summary>
        /// Combines all components into a single path joined by '/'.
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public static string CombinePathComponents(IEnumerable<string> components)
        {
            // Null rather than "/" for no components.
            if (!components.Any()) return null;
            var joinable = components.Where(s => s != string.Empty);
            // Always adds a single leading slash: ["a", "b"] gives "/a/b".
            return string.Format("/{0}", string.Join("/", joinable));
        }

        /// <summary>
        /// Parses a query string into key/value pairs.
        /// </summary>
        /// <remarks>For each key, all distinct values are collected into a set.</remarks>
        public static Dictionary<string,HashSet<string>> ParseQuery(string query)
        {
            // Null, empty or whitespace gives an empty dictionary, which later combines to a null
            // query.
            if (string.IsNullOrWhiteSpace(query)) return new Dictionary<string, HashSet<string>>();

            // ensure query has format xxx?yyy=zzz...
            int qindex = query.IndexOf('?');
            // Drops everything before the first '?' so a full URI can be passed: "x?a=1" becomes
            // "?a=1".
            if (qindex > 0) query = query.Substring(qindex, query.Length - qindex);

            // Remove leading ? if it exists
            int firstQuestionMark = query.IndexOf('?');
            // Removes only the first '?', so the text from UriBuilder.Query, which starts with
            // '?', parses the same as bare text.
            if (firstQuestionMark != -1) query = query.Remove(firstQuestionMark, 1);

            // Split the query into name/value pairs and add to dictionary
            var dict = new Dictionary<string,HashSet<string>>();
            // Empty pairs from "&&" or a trailing '&' are skipped.
            var pairs = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach(var pair in pairs)
            {
                // By definition, these pairs must not be null or empty
                var nameValue = pair.Split(new char[] { '=' }, 2);
                // Values are collected per name, so "a=1&a=2&a=1" yields a with the set {1, 2}.
                dict.Add(nameValue[0], nameValue.Length > 1 ? nameValue[1] : string.Empty);
            }
            return dict;
        }

        /// <summary>
        /// Combines all components into a single query string joined by '&amp;' and proper query string separator.
        /// </summary>
        public static string CombineQueryComponents(IDictionary<string, HashSet<string>> dict)
        {
            // Null rather than an empty string when there are no names.
            if (dict.Count == 0) return null;

            // Null sets are skipped, and a name with an empty set writes nothing. No '?' is added
            // and nothing is escaped, since UriBuilder.Query supplies the '?'.
            var nameValues = from kvp
                             in dict where kvp.Value != null
                             from value
                             in kvp.Value
                             select string.Format("{0}={1}", kvp.Key, value);

            // {a: {1, 2}, b: {3}} gives "a=1&a=2&b=3", in the dictionary's and each set's
            // enumeration order.
            return string.Join("&", nameValues);
        }
        #endregion Query Helpers
    }
}
