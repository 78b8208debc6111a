using System;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// This interface wraps the parameters used to fetch the content.
    /// </summary>
    public interface IGetModelDataRequest : IRequest
    {
        /// <summary>
        /// The unique identifier of the project.
        /// </summary>
        Guid ProjectId { get; set; }

        /// <summary>
        /// The unique identifier of the model.
        /// </summary>
        Guid ModelId { get; set; }

        /// <summary>
        /// The type of the data.
        /// </summary>
        string Key { get; set; }
    }
}
