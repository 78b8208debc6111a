using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to process a get model data request.
    /// </summary>
    public class GetPublishModelDataRequest : IGetPublishModelDataRequest
    {
        /// <summary>
        /// Metadata is always non-null; only ModelId and Key identify the data, with no project id.
        /// </summary>
        public GetPublishModelDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the model id for the data.
        /// </summary>
        public Guid ModelId { get; set; }

        /// <summary>
        /// Gets or sets the key for the data.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
