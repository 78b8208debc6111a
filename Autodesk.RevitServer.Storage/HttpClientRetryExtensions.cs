using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// HttpClient extension methods that encapsulate retry behavior.
    /// </summary>
    public static class HttpClientRetryExtensions
    {
        /// <summary>
        /// Sends a Delete request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient extension method.</param>
        /// <param name="requestUri">Uri the request is sent to.</param>
        /// <param name="cancellationToken">Token to monitor for cancellation requests.</param>
        /// <returns>HttpResponseMessage the request originated from.</returns>
        public static async Task<HttpResponseMessage> DeleteWithRetryAsync(this HttpClient client, System.Uri requestUri, CancellationToken cancellationToken = new CancellationToken())
        {
            // Delete always uses the exponential defaults; callers cannot choose the retry
            // options.
            return await SendRequestAsync(
                RetryOptions.DefaultExponential,
                cancellationToken,
                () => client.DeleteAsync(requestUri, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a Get request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient extension method.</param>
        /// <param name="retryOptions">The retry options.</param>
        /// <param name="requestUri">Uri the request is sent to.</param>
        /// <param name="completionOption">Complete read of contents or on headers.</param>
        /// <param name="cancellationToken">Token to monitor for cancellation requests.</param>
        /// <returns>HttpResponseMessage the request originated from.</returns>
        public static async Task<HttpResponseMessage> GetWithRetryAsync(
            this HttpClient client,
            RetryOptions retryOptions,
            System.Uri requestUri,
            HttpCompletionOption completionOption,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // The lambda makes a new GetAsync call on each attempt, so every retry sends a fresh
            // request.
            return await SendRequestAsync(
                retryOptions,
                cancellationToken,
                () => client.GetAsync(requestUri, completionOption, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends an HTTP request as an asynchronous operation.
        /// </summary>
        /// <param name="client">HttpClient extension method.</param>
        /// <param name="buildRequest">Function that builds a request message.</param>
        /// <param name="cancellationToken">Token to monitor for cancellation requests.</param>
        /// <returns>HttpResponseMessage the request originated from.</returns>
        public static async Task<HttpResponseMessage> SendWithRetryAsync(this HttpClient client,
            System.Func<HttpRequestMessage> buildRequest,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Exponential defaults always apply here too.
            return await SendRequestAsync(
                RetryOptions.DefaultExponential,
                cancellationToken,
                () =>
                {
                    // A new message is built for each attempt because an HttpRequestMessage cannot
                    // be sent twice by HttpClient.
                    var request = buildRequest();
                    return client.SendAsync(request, cancellationToken);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps RetryOptions to a TransientFaultHandling policy, borrowing the error detection
        /// strategy of that library's matching default policy so only faults it treats as transient
        /// are retried.
        /// </summary>
        private static RetryPolicy GetRetryPolicy(RetryOptions options)
        {
            RetryPolicy retryPolicy;

            switch (options.RetryStrategyType)
            {
                case RetryStrategyType.ExponentialBackoff:
                    // With the defaults, 5 retries with a 0.5 s minimum, 15 s maximum and 5 s
                    // delta, and the first retry sent at once.
                    ExponentialBackoff exponentialBackoffRetryStrategy = new ExponentialBackoff(
                        null, // No initial name
                        options.RetryCount,
                        options.MinBackoff,
                        options.MaxBackoff,
                        options.Backoff,
                        options.FirstFastRetry);
                    retryPolicy = new RetryPolicy(RetryPolicy.DefaultExponential.ErrorDetectionStrategy, exponentialBackoffRetryStrategy);
                    break;
                case RetryStrategyType.Fixed:
                    // With the defaults, 5 retries each 0.5 s apart, the first immediate.
                    FixedInterval fixedIntervalRetryStrategy = new FixedInterval(
                        null, // No initial name
                        options.RetryCount,
                        options.RetryInterval,
                        options.FirstFastRetry);
                    retryPolicy = new RetryPolicy(RetryPolicy.DefaultFixed.ErrorDetectionStrategy, fixedIntervalRetryStrategy);
                    break;
                case RetryStrategyType.Progressive:
                    // With the defaults, waits start at 0.5 s and grow by 0.5 s: 0.5, 1.0, 1.5 s,
                    // and so on.
                    Incremental progressiveIntervalRetryStrategy = new Incremental(
                        null, // No initial name
                        options.RetryCount,
                        options.RetryInterval,
                        options.RetryIncrement,
                        options.FirstFastRetry);
                    retryPolicy = new RetryPolicy(RetryPolicy.DefaultProgressive.ErrorDetectionStrategy, progressiveIntervalRetryStrategy);
                    break;
                default:
                    // NoRetry and any other value fall back to a single attempt.
                    retryPolicy = RetryPolicy.NoRetry;
                    break;
            }

            return retryPolicy;
        }

        private static async Task<HttpResponseMessage> SendRequestAsync(RetryOptions retryOptions,
            CancellationToken cancellationToken, System.Func<Task<HttpResponseMessage>> clientRequest)
        {
            // Checked before the switch, which would otherwise throw NullReferenceException on
            // options.
            Guard.IsNull(retryOptions, "retryOptions");

            RetryPolicy retry = GetRetryPolicy(retryOptions);

            HttpResponseMessage response = null;
            try
            {
                response = await retry.ExecuteAsync(async () =>
                {
                    var clientResponse = await clientRequest().ConfigureAwait(false);
                    // The failing response of the previous attempt is released.
                    response?.Dispose();
                    // Kept outside the lambda so the last response survives when every attempt
                    // fails and the catch below swallows the error.
                    response = clientResponse;

                    // Check for success
                    if (!response.IsSuccessStatusCode && !retryOptions.StatusCodeExceptions.Contains(response.StatusCode))
                    {
                        // Status codes listed in StatusCodeExceptions, such as 404, return without
                        // throwing and so are never retried; other failures throw
                        // HttpRequestException, which the policy may retry.
                        response.EnsureSuccessStatusCode();
                    }

                    return response;

                }, cancellationToken).ConfigureAwait(false);
            }
            // This catch clause will not be hit unless none of requests in the retry policy succeed;
            // when no attempt produced a response the exception propagates.
            catch (HttpRequestException) when (response != null)
            {
            }

            // After exhausted retries this is the last failing response rather than an exception.
            return response;
        }
    }
}
