/*
 * Exception that wraps an HttpResponseMessage so callers can read the status from Response; the
 * Exceptions factory methods create these for 400, 401, 403, 404, 415 and 500.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Autodesk.RevitServer.Storage
{
    public class HttpResponseException : Exception
    {
        /// <summary>
        /// A bare status code becomes a new response message that carries only that code.
        /// </summary>
        public HttpResponseException(HttpStatusCode statusCode)
            : this(new HttpResponseMessage(statusCode))
        {
        }

        public HttpResponseException(HttpResponseMessage response)
            : base("Processing of the HTTP request resulted in an exception. Please see the HTTP response " +
                "returned by the 'Response' property of this exception for details.")
        {
            // Null is rejected, so Response is never null once constructed.
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            this.Response = response;
        }

        public HttpResponseMessage Response { get; private set; }
    }
}
