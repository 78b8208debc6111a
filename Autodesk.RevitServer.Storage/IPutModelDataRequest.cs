using System;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Data associated with a model.
    /// </summary>
    public interface IPutModelDataRequest : IRequest
    {
        /// <summary>
        /// The project identifier.
        /// </summary>
        Guid ProjectId { get; set; }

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
