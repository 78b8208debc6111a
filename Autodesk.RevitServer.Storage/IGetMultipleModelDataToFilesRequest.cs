using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// This interface wraps the parameters used to fetch the content.
    /// </summary>
    public interface IGetMultipleModelDataToFilesRequest : IRequest
    {
        /// <summary>
        /// The unique identifier of the project.
        /// </summary>
        System.Guid ProjectId { get; set; }

        /// <summary>
        /// The unique identifier of the model.
        /// </summary>
        System.Guid ModelId { get; set; }

        /// <summary>
        /// Key and Path mapping of the data
        /// </summary>
        IDictionary<string, string> KeyPathMapping { get; set; }
    }
}
