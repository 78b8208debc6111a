using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to a get model data request.
    /// </summary>
    public class GetMultipleModelDataToFilesRequest : IGetMultipleModelDataToFilesRequest
    {
        /// <summary>
        /// Metadata is always non-null; KeyPathMapping has no default and must be set to a
        /// non-empty dictionary before validation.
        /// </summary>
        public GetMultipleModelDataToFilesRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the project id for the data.
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the model id for the data.
        /// </summary>
        public Guid ModelId { get; set; }

        /// <summary>
        /// Gets or sets the mapping of key, filepath pairs to be retrieved.
        /// </summary>
        public IDictionary<string, string> KeyPathMapping { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
