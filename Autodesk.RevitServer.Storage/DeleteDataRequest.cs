using System;
using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Contains all the information to process a delete data request.
    /// </summary>
    public class DeleteDataRequest : IDeleteDataRequest
    {
        /// <summary>
        /// Metadata starts as an empty dictionary so callers can add entries without a null check;
        /// the setter is private, so the dictionary instance never changes.
        /// </summary>
        public DeleteDataRequest()
        {
            Metadata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the <see cref="Uri"/> of the data object to delete.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets additional request metadata
        /// </summary>
        public IDictionary<string, object> Metadata { get; private set; }
    } 
}
