using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to put data in a data store.
    /// </summary>
    public class PutDataRequest : IPutDataRequest
    {
        /// <summary>
        /// Public callers always get a fresh empty metadata dictionary.
        /// </summary>
        public PutDataRequest()
            : this(null)
        {
        }

        /// <summary>
        /// A caller-supplied dictionary is used as-is, not copied, so later changes to it show in
        /// this request.
        /// </summary>
        internal PutDataRequest(IDictionary<string, object> metadata)
        {
            if (metadata != null)
            {
                this.Metadata = metadata;
            }
            else
            {
                this.Metadata = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Gets or sets the key or name/id of the data.
        /// </summary>
        [SuppressMessage("CA2227", "", Justification = @"Required to support serialization.")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the content type (e.g. text/xml, application/octet-stream) of the data.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets additional request metadata.
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
