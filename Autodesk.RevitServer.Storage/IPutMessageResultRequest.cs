namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Request to upload a message result.
    /// </summary>
    public interface IPutMessageResultRequest : IRequest
    {
        /// <summary>
        /// The generated identifier for the request.
        /// </summary>
        string RequestId { get; set; }

        /// <summary>
        /// The path used by the storage system to organize results and
        /// by retrievers to find the corresponding message results.
        /// The corresponding message's message route is the default but can be overridden.
        /// </summary>
        string KeyPath { get; set; }

        /// <summary>
        /// The value of the message result as JSON.
        /// </summary>
        string Json { get; set; }
    }
}
