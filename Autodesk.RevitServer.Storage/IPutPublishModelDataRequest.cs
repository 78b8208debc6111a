using System;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Data associated with a publish model data request.
    /// </summary>
    public interface IPutPublishModelDataRequest : IRequest
    {
        /// <summary>
        /// The model identifier.
        /// </summary>
        Guid ModelId { get; set; }

        /// <summary>
        /// The storage key for this model data.
        /// </summary>
        string Key { get; set; }

        /// <summary>
        /// The content type of the data to upload.
        /// </summary>
        string ContentType { get; set; }
    }
}
