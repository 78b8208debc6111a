/*
 * Sends JSON requests over HTTP and turns the answers and HTTP failures into plain objects or
 * typed exceptions. Send serializes the body with the one shared serializer, sends it, and reads
 * the reply through _Read. An error reply is also read through _Read so its body ends up in the
 * exception message. ToFields round-trips an object through the same serializer to get a field
 * dictionary that callers can extend before sending it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// JSON over HTTP to a CouchDB-style server. A refused connection becomes
    /// DatabaseServerNotAvailableException, 404 ResourceNotFoundException, 409 BadRevisionException.
    /// </summary>
    internal static class CouchConnection
    {
        /// <summary>
        /// JavaScriptSerializer rejects JSON longer than MaxJsonLength, so the limit is raised to
        /// let large documents through.
        /// </summary>
        internal static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        /// <summary>
        /// Returns a Dictionary&lt;string, object&gt; for a JSON object and an object[] for an array.
        /// </summary>
        internal static object Send(string method, string url, object body)
        {
            var request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            try
            {
                // With a null body no content type or length is set and no request stream is
                // opened, as for a DELETE.
                if (body != null)
                {
                    byte[] content = Encoding.UTF8.GetBytes(Serializer.Serialize(body));
                    request.ContentType = "application/json";
                    // The length counts UTF-8 bytes, not characters: "é" counts as 2.
                    request.ContentLength = content.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(content, 0, content.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                {
                    return _Read(response);
                }
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                // A WebException with no HTTP response, such as a refused connection, has no
                // status code to sort by.
                if (response == null)
                {
                    throw new DatabaseServerNotAvailableException("Document database server not available: " + url, e);
                }
                string message;
                // The error response is disposed once its body is in the message, before any
                // exception is thrown.
                using (response)
                {
                    message = string.Format("{0} {1} answered {2}: {3}", method, url, (int) response.StatusCode,
                                            Serializer.Serialize(_Read(response)));
                }
                switch (response.StatusCode)
                {
                    case HttpStatusCode.NotFound:
                        throw new ResourceNotFoundException(message, e);
                    case HttpStatusCode.Conflict:
                        throw new BadRevisionException(message, e);
                    // Any status other than 404 and 409 lands here.
                    default:
                        throw new DocumentDatabaseException(message, e);
                }
            }
        }

        /// <summary>
        /// Dates are written as "\/Date(ms)\/"; the server gives them back without the escaped
        /// slash, which is put back so they read as dates again.
        /// </summary>
        private static object _Read(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // For example "/Date(1500)/" inside quotes becomes "\/Date(1500)\/".
                string json = reader.ReadToEnd().Replace("\"/Date(", "\"\\/Date(").Replace(")/\"", ")\\/\"");
                // An empty reply body gives null rather than a parse error.
                return json.Length == 0 ? null : Serializer.DeserializeObject(json);
            }
        }

        /// <summary>
        /// The object's serialized fields, with the extra fields added over them.
        /// </summary>
        internal static Dictionary<string, object> ToFields(object value, IEnumerable<KeyValuePair<string, object>> extraFields)
        {
            var fields = Serializer.Deserialize<Dictionary<string, object>>(Serializer.Serialize(value));
            if (extraFields != null)
            {
                foreach (var pair in extraFields)
                {
                    // An extra field with the same key as a serialized one replaces it.
                    fields[pair.Key] = pair.Value;
                }
            }
            return fields;
        }

        internal static string Escape(string name)
        {
            // Reserved characters such as "/" and "?" are percent-encoded, so a name stays one URL
            // segment or query value.
            return Uri.EscapeDataString(name);
        }
    }
}
