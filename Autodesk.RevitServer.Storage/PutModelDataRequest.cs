using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to process a put model data request.
    /// </summary>
    public class PutModelDataRequest : IPutModelDataRequest
    {
        /// <summary>
        /// Metadata is always non-null; validation requires Key and ContentType non-blank and both
        /// ids not Guid.Empty.
        /// </summary>
        public PutModelDataRequest()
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
        /// Gets or sets the content type defining the media type for the data.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
