using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Autodesk.RevitServer.Storage.Logging;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// DelegatingHandler that logs HttpRequestMessage.
    /// </summary>
    public class HttpDiagnosticHandler : DelegatingHandler
    {
        /// <summary>
        /// The logger is required; the event builder is stored without a check, and a null builder
        /// fails in SendAsync.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        private readonly IRevitStorageClientEventBuilder _eventBuilder;
        private bool _disposed;

        /// <summary>
        /// Constructs an instance of HttpDiagnosticHandler.
        /// </summary>
        /// <param name="name">Application name</param>
        /// <param name="logger">Logger instance</param>
        /// <param name="eventBuilder">Event builder</param>
        public HttpDiagnosticHandler(string name, Microsoft.Extensions.Logging.ILogger logger, IRevitStorageClientEventBuilder eventBuilder)
        {
            Guard.IsNull(logger, "logger");
            _logger = logger;
            _eventBuilder = eventBuilder;
        }

        /// <summary>
        /// Send HTTP request as asynchronous operation.
        /// </summary>
        /// <param name="request">HTTP request message to send</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>HTTP response message from the HTTP request</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in Finally.")]
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            Exception exception = null;
            // Timing starts before the inner call, so latency includes the whole downstream
            // pipeline and network time.
            Stopwatch timer = Stopwatch.StartNew();

            try
            {
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Only the innermost exception is kept for the log; the original is rethrown
                // unchanged with its stack.
                exception = ex.GetBaseException();
                throw;
            }
            finally
            {
                timer.Stop();
                long latency = timer.ElapsedMilliseconds;

                // Runs on success and on failure; response is null when the inner send threw.
                var eventMessage = _eventBuilder.BuildEvent(request, response, latency);

                if (exception != null)
                {
                    // Failures log at Error with the exception; successes, including HTTP error
                    // statuses, log only at Debug.
                    _logger.Log(LogLevel.Error, new EventId(0), eventMessage, exception, (e, ex) => string.Join(", ", e));
                }
                else
                {
                    _logger.Log(LogLevel.Debug, new EventId(0), eventMessage, null, (e, ex) => string.Join(", ", e));
                }
            }

            return response;
        }

        /// <summary>
        /// Releases the unmanaged resources that are used by the MessageHandler and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True if called from Dispose()</param>
        protected override void Dispose(bool disposing)
        {
            // The flag only records disposal; the handler owns nothing extra, and base disposal
            // releases the inner handler.
            if (disposing && !_disposed)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
