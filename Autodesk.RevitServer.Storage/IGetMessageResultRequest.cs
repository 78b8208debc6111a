namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// This interface wraps the parameters used to fetch the message string.
    /// </summary>
    public interface IGetMessageResultRequest : IRequest
    {
        /// <summary>
        /// Id of request
        /// </summary>
        string RequestId { get; set; }

        /// <summary>
        /// KeyPath of request
        /// </summary>
        string KeyPath { get; set; }
    }
}
