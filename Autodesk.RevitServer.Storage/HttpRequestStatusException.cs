/*
 * Exception that records an HTTP status code alongside a message built from it;
 * Exceptions.HttpRequestStatus creates one from a bare status code.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Autodesk.RevitServer.Storage
{
    public class HttpRequestStatusException : Exception
    {
        public HttpRequestStatusException(HttpStatusCode statusCode)
            : base(statusCode.ToString())
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// The message puts the status name first, so NotFound with "missing" gives "NotFound:
        /// missing".
        /// </summary>
        public HttpRequestStatusException(HttpStatusCode statusCode, string message)
            : base(string.Format("{0}: {1}", statusCode, message))
        {
            this.StatusCode = statusCode;
        }

        public HttpRequestStatusException(HttpStatusCode statusCode, string message, Exception innerException)
            : base(string.Format("{0}: {1}", statusCode, message), innerException)
        {
            this.StatusCode = statusCode;
        }

        protected HttpRequestStatusException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        /// <summary>
        /// Each public constructor sets this from its statusCode argument.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
