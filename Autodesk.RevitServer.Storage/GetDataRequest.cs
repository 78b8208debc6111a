using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to a get data request.
    /// </summary>
    public class GetDataRequest : IGetDataRequest
    {
        /// <summary>
        /// Metadata is always non-null and keeps one instance for the request's lifetime.
        /// </summary>
        public GetDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the <see cref="Uri"/> of the data location.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    }
}
