// Stand-in for the Transient Fault Handling application block (namespace
// Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling), which is not served: retry policies that run an
// action again, after the delays their retry strategy gives, while the error detection strategy calls the fault
// transient. Only the members the code calls. The default policies count faults of the network as transient
// (HttpRequestException, WebException, IOException, SocketException, TimeoutException); NoRetry never retries.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    public abstract class RetryStrategy
    {
        protected RetryStrategy(string name, bool firstFastRetry)
        {
            Name = name;
            FastFirstRetry = firstFastRetry;
        }

        public string Name { get; }

        public bool FastFirstRetry { get; }

        /// <summary>The wait before retry number <paramref name="retry"/> (from 1), or null when no retry is left.</summary>
        internal TimeSpan? GetDelay(int retry)
        {
            if (retry > RetryCount)
            {
                return null;
            }
            return retry == 1 && FastFirstRetry ? TimeSpan.Zero : Delay(retry);
        }

        internal abstract int RetryCount { get; }

        internal abstract TimeSpan Delay(int retry);
    }

    public class FixedInterval : RetryStrategy
    {
        private readonly int _retryCount;
        private readonly TimeSpan _interval;

        public FixedInterval(string name, int retryCount, TimeSpan retryInterval, bool firstFastRetry)
            : base(name, firstFastRetry)
        {
            _retryCount = retryCount;
            _interval = retryInterval;
        }

        internal override int RetryCount => _retryCount;

        internal override TimeSpan Delay(int retry) => _interval;
    }

    public class Incremental : RetryStrategy
    {
        private readonly int _retryCount;
        private readonly TimeSpan _initial;
        private readonly TimeSpan _increment;

        public Incremental(string name, int retryCount, TimeSpan initialInterval, TimeSpan increment, bool firstFastRetry)
            : base(name, firstFastRetry)
        {
            _retryCount = retryCount;
            _initial = initialInterval;
            _increment = increment;
        }

        internal override int RetryCount => _retryCount;

        internal override TimeSpan Delay(int retry) => _initial + TimeSpan.FromTicks(_increment.Ticks * (retry - 1));
    }

    public class ExponentialBackoff : RetryStrategy
    {
        private static readonly Random Random = new Random();
        private readonly int _retryCount;
        private readonly TimeSpan _minBackoff;
        private readonly TimeSpan _maxBackoff;
        private readonly TimeSpan _deltaBackoff;

        public ExponentialBackoff(string name, int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff, bool firstFastRetry)
            : base(name, firstFastRetry)
        {
            _retryCount = retryCount;
            _minBackoff = minBackoff;
            _maxBackoff = maxBackoff;
            _deltaBackoff = deltaBackoff;
        }

        internal override int RetryCount => _retryCount;

        /// <summary>minBackoff, then growing by (2^n - 1) times deltaBackoff (+/- 20%), never above maxBackoff.</summary>
        internal override TimeSpan Delay(int retry)
        {
            double jitter;
            lock (Random)
            {
                jitter = 0.8 + Random.NextDouble() * 0.4;
            }
            double ms = _minBackoff.TotalMilliseconds + (Math.Pow(2, retry - 1) - 1) * _deltaBackoff.TotalMilliseconds * jitter;
            return TimeSpan.FromMilliseconds(Math.Min(ms, _maxBackoff.TotalMilliseconds));
        }
    }

    public class RetryPolicy
    {
        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, RetryStrategy retryStrategy)
        {
            ErrorDetectionStrategy = errorDetectionStrategy ?? throw new ArgumentNullException(nameof(errorDetectionStrategy));
            RetryStrategy = retryStrategy ?? throw new ArgumentNullException(nameof(retryStrategy));
        }

        public static RetryPolicy NoRetry { get; } =
            new RetryPolicy(new NetworkErrorStrategy(false), new FixedInterval(null, 0, TimeSpan.Zero, false));

        public static RetryPolicy DefaultFixed { get; } =
            new RetryPolicy(new NetworkErrorStrategy(true), new FixedInterval(null, 10, TimeSpan.FromSeconds(1), true));

        public static RetryPolicy DefaultProgressive { get; } =
            new RetryPolicy(new NetworkErrorStrategy(true), new Incremental(null, 10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), true));

        public static RetryPolicy DefaultExponential { get; } =
            new RetryPolicy(new NetworkErrorStrategy(true), new ExponentialBackoff(null, 10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(10), true));

        public ITransientErrorDetectionStrategy ErrorDetectionStrategy { get; }

        public RetryStrategy RetryStrategy { get; }

        public Task ExecuteAsync(Func<Task> taskAction, CancellationToken cancellationToken)
        {
            return ExecuteAsync(async () =>
            {
                await taskAction().ConfigureAwait(false);
                return true;
            }, cancellationToken);
        }

        /// <summary>
        /// Runs the action; a fault the detection strategy calls transient is followed by a wait and another run
        /// while the retry strategy has retries left. The last fault is rethrown; cancellation stops the retries.
        /// </summary>
        public async Task<T> ExecuteAsync<T>(Func<Task<T>> taskAction, CancellationToken cancellationToken)
        {
            for (int retry = 1; ; retry++)
            {
                TimeSpan? delay = null;
                try
                {
                    return await taskAction().ConfigureAwait(false);
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested && ErrorDetectionStrategy.IsTransient(ex)
                                           && (delay = RetryStrategy.GetDelay(retry)) != null)
                {
                }
                await Task.Delay(delay.Value, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>The detection strategy of the default policies (faults of the network) and of NoRetry (none).</summary>
        private class NetworkErrorStrategy : ITransientErrorDetectionStrategy
        {
            private readonly bool _retryNetworkErrors;

            public NetworkErrorStrategy(bool retryNetworkErrors)
            {
                _retryNetworkErrors = retryNetworkErrors;
            }

            public bool IsTransient(Exception ex)
            {
                return _retryNetworkErrors && (ex is HttpRequestException || ex is WebException || ex is IOException
                                               || ex is SocketException || ex is TimeoutException);
            }
        }
    }
}
