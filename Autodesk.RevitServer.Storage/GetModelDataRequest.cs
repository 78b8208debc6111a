using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to process a get model data request.
    /// </summary>
    public class GetModelDataRequest : IGetModelDataRequest
    {
        /// <summary>
        /// Metadata is always non-null; ProjectId and ModelId must not be Guid.Empty and Key must
        /// not be blank to pass validation.
        /// </summary>
        public GetModelDataRequest()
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
        /// Gets or sets the key for the data.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
