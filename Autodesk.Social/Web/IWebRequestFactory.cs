/*
 * Declares a single contract method that creates a WebRequest for a given URL string.
 */
using System.Net;

namespace Autodesk.Social.Web
{
	public interface IWebRequestFactory
	{
		WebRequest CreateRequest(string url);
	}
}
