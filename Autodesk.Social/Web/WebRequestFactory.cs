/*
 * Creates web requests from a URL, behind an interface for substitution.
 */
using System.Net;

namespace Autodesk.Social.Web
{
    internal class WebRequestFactory : IWebRequestFactory
    {
        public WebRequest CreateRequest(string url)
        {
            return WebRequest.Create(url);
        }
    }
}
