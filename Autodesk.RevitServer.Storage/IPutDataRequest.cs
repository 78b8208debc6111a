namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Request to upload data.
    /// </summary>
    public interface IPutDataRequest : IRequest
    {
        /// <summary>
        /// The storage key for the request.
        /// </summary>
        string Key { get; set; }

        /// <summary>
        /// The content type of the data to upload.
        /// </summary>
        string ContentType { get; set; }
    }
}
