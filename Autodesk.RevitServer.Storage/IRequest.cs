using System.Collections.Generic;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// General purpose state.
    /// </summary>
    public interface IRequest
    {
        /// <summary>
        /// General purpose metadata for the request.
        /// </summary>
        IDictionary<string, object> Metadata { get; }
    }
}
