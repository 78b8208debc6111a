using System.ServiceModel;

namespace Autodesk.Social.Services.Files.ServiceContracts.Client.Internals
{
	/// <summary>
	/// Empty wrapped reply, so UploadChunk stays request and reply while carrying no data.
	/// </summary>
	[MessageContract(WrapperName = "UploadChunkResponse", WrapperNamespace = "http://services.example/files/2009/01", IsWrapped = true)]
	public class UploadChunkResponse
	{
	}
}
