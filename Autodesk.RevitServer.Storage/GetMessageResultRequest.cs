using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to process a get message result request.
    /// </summary>
    public class GetMessageResultRequest : IGetMessageResultRequest
    {
        /// <summary>
        /// Metadata is always non-null; RequestId must parse as a Guid to pass the request checks.
        /// </summary>
        public GetMessageResultRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the request id of the message result to get.
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Gets or sets the keypath of the message result to get.
        /// </summary>
        public string KeyPath { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    } 
}
