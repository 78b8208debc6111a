using System;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// This interface wraps the parameters used to fetch the content.
    /// </summary>
    public interface IGetDataRequest : IRequest
    {
        /// <summary>
        /// The URI of the data.
        /// </summary>
        Uri Uri { get; set; }
    }
}
