using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to process a delete model data request.
    /// </summary>
    public class DeleteModelDataRequest : IDeleteModelDataRequest
    {
        /// <summary>
        /// Metadata is created here and cannot be replaced afterwards, only filled.
        /// </summary>
        public DeleteModelDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the project id for the model data to delete.
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the model id for the model data to delete.
        /// </summary>
        public Guid ModelId { get; set; }

        /// <summary>
        /// Gets or sets the key of the model data to delete.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
