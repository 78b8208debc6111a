/*
 * Template for fetching a value that may come back invalid: RetrieveData calls GetData up to six
 * times, returns the first result IsDataValid accepts, and otherwise returns
 * GetValueForInvalidData.
 */
using System;
using System.Threading;
using Castle.Core.Logging;

namespace Autodesk.Social.Core
{
    public abstract class RetryingDataRetrieverTemplate<T>
    {
        private const int _NUMBER_OF_RETRIES = 6;

        private ILogger _logger = NullLogger.Instance;

        protected RetryingDataRetrieverTemplate(ILogger logger)
        {
            if (logger != null)
            {
                _logger = logger;
            }
        }

        public T RetrieveData()
        {
            for (int i = 0; i < _NUMBER_OF_RETRIES; i++)
            {
                T value = GetData();

                if (IsDataValid(value))
                {
                    if (i > 0)
                    {
                        _logger.InfoFormat(
                            "RetryingDataRetriever<{0}> got valid result on retry {1}", typeof(T).Name, i);
                    }
                    return value;
                }

                // Doubling wait after each invalid result: 100, 200, 400, 800, 1600, 3200 ms,
                // including after the last attempt, so a full failure sleeps about 6.3 s;
                // exceptions from GetData are not caught.
                int retryLength = (int)(Math.Pow(2, i) * 100);
                Thread.Sleep(retryLength);
            }

            return GetValueForInvalidData();
        }

        public abstract T GetData();

        public abstract bool IsDataValid(T data);

        public abstract T GetValueForInvalidData();
    }
}
