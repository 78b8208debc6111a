using System.Collections.Generic;
using System.Net.Http;

namespace Autodesk.RevitServer.Storage.Logging
{
    /// <summary>
    /// Builds an event from storage.
    /// </summary>
    public interface IRevitStorageClientEventBuilder
    {
        /// <summary>
        /// Builds an event based on a request, response, and timing.
        /// </summary>
        /// <param name="request">The related request.</param>
        /// <param name="response">The related response.</param>
        /// <param name="durationInMilliseconds">The duration from request creation to response creation time.</param>
        /// <returns></returns>
        Dictionary<string, object> BuildEvent(HttpRequestMessage request, HttpResponseMessage response, long durationInMilliseconds);
    }
}
