using System;
using System.Collections.Generic;
using System.Net;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Immutable retry settings; one strategy type is chosen and only the fields that strategy
    /// reads matter, the others keep defaults.
    /// </summary>
    public class RetryOptions
    {
        /// <summary>
        /// <para>Gets a default set of parameters for an exponential back off retry strategy.</para>
        /// </summary>
        /// <remarks>
        /// <para>This retry strategy will have up to 5 additional attempts with a minimum 
        /// back off of 500ms, a maximum back off of 15s and a back off delta of 5s. 
        /// The first retry attempt is immediate.</para></remarks>
        public static readonly RetryOptions DefaultExponential;

        /// <summary>
        /// <para>Gets a default set of parameters for a fixed interval retry strategy.</para>
        /// </summary>
        /// <remarks>
        /// <para>This retry strategy has 5 retries with 500 ms starting interval. 
        /// The first retry is immediate.</para></remarks>
        public static readonly RetryOptions DefaultFixed;

        /// <summary>
        /// <para>Gets a default set of parameters for a incremental interval retry strategy.</para>
        /// </summary>
        /// <remarks>
        /// <para>This retry strategy has 5  retries with 500ms starting 
        /// interval and an increment of 500ms. The first retry is immediate.</para></remarks>
        public static readonly RetryOptions DefaultProgressive;

        /// <summary>
        /// <para>Gets a default set of parameters for a no retry logic.</para>
        /// </summary>
        /// <remarks><para>This retry strategy uses no retry logic.</para>
        /// </remarks>
        public static readonly RetryOptions DefaultNoRetry;

        /// <summary>
        /// The static constructor order matters: the public constructors read the Default fields,
        /// so DefaultExponential, DefaultFixed and DefaultProgressive must exist before
        /// DefaultNoRetry is built from DefaultFixed.
        /// </summary>
        static RetryOptions()
        {
            DefaultExponential = new RetryOptions(RetryStrategyType.ExponentialBackoff,
                5,
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(15),
                TimeSpan.FromSeconds(5.0),
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(0.5),
                true);

            DefaultFixed = new RetryOptions(RetryStrategyType.Fixed,
                5,
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(15),
                TimeSpan.FromSeconds(5.0),
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(0.5),
                true);

            DefaultProgressive = new RetryOptions(RetryStrategyType.Progressive,
                5,
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(15),
                TimeSpan.FromSeconds(5.0),
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(0.5),
                true);

            // Built last because the parameterless constructor copies values from DefaultFixed.
            DefaultNoRetry = new RetryOptions();
        }

        /// <summary>
        /// <para>Initializes instance of <see cref="Autodesk.RevitServer.Storage.RetryOptions"/> with default values.</para>
        /// </summary>
        public RetryOptions()
            : this(RetryStrategyType.NoRetry,
                   DefaultFixed.RetryCount,
                   DefaultFixed.MinBackoff,
                   DefaultFixed.MaxBackoff,
                   DefaultFixed.Backoff,
                   DefaultFixed.RetryInterval,
                   DefaultFixed.RetryIncrement,
                   DefaultFixed.FirstFastRetry)
        {
        }

        /// <summary>
        /// <para>Initializes instance of <see cref="Autodesk.RevitServer.Storage.RetryOptions"/> 
        /// with a retry count and back off values. The exponential back off strategy 
        /// is used in this constructor.</para>
        /// </summary>
        /// <param name="retryCount">Max number of retries before exiting with an exception.</param>
        /// <param name="minBackoff">Minimum back off time.</param>
        /// <param name="maxBackoff">Maximum back off time.</param>
        /// <param name="backoff">How much back off time to add.</param>
        public RetryOptions(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan backoff)
            : this(RetryStrategyType.ExponentialBackoff,
                   retryCount,
                   minBackoff,
                   maxBackoff,
                   backoff,
                   DefaultExponential.RetryInterval,
                   DefaultExponential.RetryIncrement,
                   DefaultExponential.FirstFastRetry)
        {
        }

        /// <summary>
        /// <para>Initializes instance of <see cref="Autodesk.RevitServer.Storage.RetryOptions"/> with only a retry count and interval. 
        /// The fixed interval strategy is used in this constructor.</para>
        /// </summary>
        /// <param name="retryCount">Max number of retries before exiting with an exception.</param>
        /// <param name="retryInterval">Retry interval.</param>
        public RetryOptions(int retryCount, TimeSpan retryInterval)
            : this(RetryStrategyType.Fixed,
                   retryCount,
                   DefaultFixed.MinBackoff,
                   DefaultFixed.MaxBackoff,
                   DefaultFixed.Backoff,
                   retryInterval,
                   DefaultFixed.RetryIncrement,
                   DefaultFixed.FirstFastRetry)
        {
        }

        /// <summary>
        /// <para>Initializes instance of <see cref="Autodesk.RevitServer.Storage.RetryOptions"/> with a retry count, interval, and growth.
        /// The incremental interval strategy is used in this constructor.</para>
        /// </summary>
        /// <param name="retryCount">Max number of retries before exiting with an exception.</param>
        /// <param name="retryInterval">Retry interval.</param>
        /// <param name="retryIncrement">Retry increment interval.</param>
        public RetryOptions(int retryCount, TimeSpan retryInterval, TimeSpan retryIncrement)
            : this(RetryStrategyType.Progressive,
                   retryCount,
                   DefaultProgressive.MinBackoff,
                   DefaultProgressive.MaxBackoff,
                   DefaultProgressive.Backoff,
                   retryInterval,
                   retryIncrement,
                   DefaultProgressive.FirstFastRetry)
        {
        }

        /// <summary>
        /// <para>Initializes instance of <see cref="Autodesk.RevitServer.Storage.RetryOptions"/>.</para>
        /// </summary>
        /// <param name="type">Retry strategy type.</param>
        /// <param name="retryCount">Max number of retries before exiting with an exception.</param>
        /// <param name="minBackoff">Minimum back off time.</param>
        /// <param name="maxBackoff">Maximum back off time.</param>
        /// <param name="backoff">How much back off time to add.</param>
        /// <param name="retryInterval">Retry interval.</param>
        /// <param name="retryIncrement">Retry increment interval.</param>
        /// <param name="firstFastRetry">Whether to don't wait on first attempt.</param>
        protected RetryOptions(RetryStrategyType type,
                               int retryCount,
                               TimeSpan minBackoff,
                               TimeSpan maxBackoff,
                               TimeSpan backoff,
                               TimeSpan retryInterval,
                               TimeSpan retryIncrement,
                               bool firstFastRetry)
        {
            // Checks run before assignment, so an invalid argument leaves no half-built object.
            Guard.UndefinedEnum(typeof(RetryStrategyType), type, "type");
            // Zero passes, since NegativeValue rejects only values below zero.
            Guard.NegativeValue(retryCount, "retryCount");
            Guard.NegativeValue(minBackoff.Ticks, "minBackoff");
            Guard.NegativeValue(maxBackoff.Ticks, "maxBackoff");
            Guard.NegativeValue(backoff.Ticks, "backoff");
            // Compares milliseconds; equal min and max pass, e.g. 0.5 s and 15 s pass, 20 s and 15
            // s throw.
            Guard.GreaterThan(minBackoff.TotalMilliseconds, maxBackoff.TotalMilliseconds, "minBackoff");
            Guard.NegativeValue(retryInterval.Ticks, "retryInterval");
            Guard.NegativeValue(retryIncrement.Ticks, "retryIncrement");

            this.RetryStrategyType = type;
            this.RetryCount = retryCount;
            this.Backoff = backoff;
            this.MaxBackoff = maxBackoff;
            this.MinBackoff = minBackoff;
            this.RetryInterval = retryInterval;
            this.RetryIncrement = retryIncrement;
            this.FirstFastRetry = firstFastRetry;
            // Each instance gets its own list, so changing it on a shared default such as
            // DefaultExponential affects every caller using that default; these codes return to
            // the caller without retry.
            this.StatusCodeExceptions = new List<HttpStatusCode>()
                                            {
                                                HttpStatusCode.NotFound,
                                                HttpStatusCode.MethodNotAllowed,
                                                HttpStatusCode.Unauthorized,
                                                HttpStatusCode.Forbidden,
                                                HttpStatusCode.BadRequest
                                            };
        }

        /// <summary>
        /// <para>Gets the retry strategy type.</para>
        /// </summary>
        public RetryStrategyType RetryStrategyType { get; private set; }

        /// <summary>
        /// <para>Gets the max number of retries before exiting with an exception.</para>
        /// </summary>
        public int RetryCount { get; private set; }

        /// <summary>
        /// <para>Gets the how much back off time to add.</para>
        /// </summary>
        public TimeSpan Backoff { get; private set; }
        
        /// <summary>
        /// <para>Gets the maximum back off time.</para>
        /// </summary>
        public TimeSpan MaxBackoff { get; private set; }
        
        /// <summary>
        /// <para>Gets the minimum back off time.</para>
        /// </summary>
        public TimeSpan MinBackoff { get; private set; }
        
        /// <summary>
        /// <para>Gets the retry interval.</para>
        /// </summary>
        public TimeSpan RetryInterval { get; private set; }

        /// <summary>
        /// <para>Gets the incrememental retry interval.</para>
        /// </summary>
        public TimeSpan RetryIncrement { get; private set; }

        /// <summary>
        /// <para>Gets whether to don't wait on first attempt.</para>
        /// </summary>
        public bool FirstFastRetry { get; private set; }

        /// <summary>
        /// <para>Gets the status code exceptions we do not retry for.</para>
        /// </summary>
        public ICollection<HttpStatusCode> StatusCodeExceptions { get; private set; }
    }
}
