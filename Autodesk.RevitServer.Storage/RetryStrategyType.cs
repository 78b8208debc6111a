namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Retry strategy detection approach.
    /// </summary>
    public enum RetryStrategyType
    {
        /// <summary>
        /// Exponential backoff.
        /// </summary>
        ExponentialBackoff,

        /// <summary>
        /// Fixed backoff.
        /// </summary>
        Fixed,

        /// <summary>
        /// Progressive backoff.
        /// </summary>
        Progressive,

        /// <summary>
        /// No retry.
        /// </summary>
        NoRetry
    }
}
