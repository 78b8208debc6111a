using System;
using System.Net;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Factory helpers return the exception rather than throwing it, so callers write "throw
    /// Exceptions.NotFound();" and the throw stays visible at the call site.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        /// Constructs an Argument exception.
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <returns>An argument exception.</returns>
        public static Exception Argument(string paramName)
        {
            // The single argument becomes the exception message, not its ParamName.
            return new ArgumentException(paramName);
        }

        /// <summary>
        /// Constructs an ArgumentNull exception.
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <returns>An argument null exception.</returns>
        public static Exception ArgumentNull(string paramName)
        {
            // Here the argument becomes ParamName, unlike Argument above.
            return new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Constructs an HTTP 400 exception.
        /// </summary>
        /// <returns>An exception representing an HTTP 400 status code.</returns>
        public static Exception BadRequest()
        {
            // Each HTTP helper wraps a fresh HttpResponseMessage carrying only the status code,
            // reachable through the exception's Response property.
            return new HttpResponseException(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Constructs an HTTP 403 exception.
        /// </summary>
        /// <returns>An exception representing an HTTP 403 status code.</returns>
        public static Exception Forbidden()
        {
            return new HttpResponseException(HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Constructs an HTTP request status exception.
        /// </summary>
        /// <param name="statusCode">An http status code.</param>
        /// <returns>An exception representing the depicted status code.</returns>
        public static Exception HttpRequestStatus(HttpStatusCode statusCode)
        {
            // Produces a different exception type from the HTTP helpers, carrying the code in
            // StatusCode instead of in a response message.
            return new HttpRequestStatusException(statusCode);
        }

        /// <summary>
        /// Constructs an HTTP 500 exception.
        /// </summary>
        /// <returns>An exception representing an HTTP 500 status code.</returns>
        public static Exception InternalServerError()
        {
            return new HttpResponseException(HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Constructs an Invalid Operation exception.
        /// </summary>
        /// <param name="message">Reason that the invalid operation occured.</param>
        /// <returns>An invalid operation exception.</returns>
        public static Exception InvalidOperation(string message)
        {
            return new InvalidOperationException(message);
        }

        /// <summary>
        /// Constructs an HTTP 404 exception.
        /// </summary>
        /// <returns>An exception representing an HTTP 404 status code.</returns>
        public static Exception NotFound()
        {
            return new HttpResponseException(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Constructs an HTTP 401 exception.
        /// </summary>
        /// <returns>An exception representing an HTTP 401 status code.</returns>
        public static Exception Unauthorized()
        {
            return new HttpResponseException(HttpStatusCode.Unauthorized);
        }

        /// <summary>
        /// Constructs an HTTP 415 exception.
        /// </summary>
        /// <returns>An exception representing an HTTP 415 status code.</returns>
        public static Exception UnsupportedMediaType()
        {
            return new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
        }
    }
}
