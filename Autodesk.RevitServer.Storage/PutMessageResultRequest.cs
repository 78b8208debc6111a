using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Request to put a message result in storage.
    /// </summary>
    public class PutMessageResultRequest : IPutMessageResultRequest
    {
        /// <summary>
        /// Metadata is always non-null; RequestId must parse as a Guid to pass validation, while
        /// KeyPath and Json are not checked there.
        /// </summary>
        public PutMessageResultRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the request id of the message result to put.
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Gets or sets the key path of the message result to put.
        /// </summary>
        public string KeyPath { get; set; }

        /// <summary>
        /// Gets or sets the json string of the message result to put.
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    } 
}
