/*
 * Forwards each upload operation to the generated WCF client, creating a new client from the
 * "upload" endpoint configuration on every call. Each method follows the same steps: make the
 * call, Close on success, and on any exception Abort and rethrow, so the caller sees the original
 * exception. No client is kept between calls, so the class holds no state of its own.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.IO;


namespace Autodesk.Social.Services.Files.ServiceContracts.Client
{
    public partial class FileUploadServiceClient : Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.IFileUploadService
    {
		public void AbortUpload(string uploadId) {
			Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient client = 
				new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient("upload");
            
			// Close sits inside the try, so a failure while closing also reaches the catch and
			// gets Abort.
			try
			{
			client.AbortUpload(uploadId);
			client.Close();
			}
			catch (System.Exception)
			{
				// Abort rather than Close: Close on a faulted channel throws again and would mask
				// the original exception, while Abort tears the channel down at once.
				client.Abort();
				// A bare throw keeps the original stack trace.
				throw;
			}
		}
		/// <summary>
		/// Unpacks the message contract into the generated client's separate parameters and puts
		/// the returned file id into a new response message.
		/// </summary>
		public Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.SynchronousFileUploadResponseMessage SynchronousUpload(Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.SynchronousFileUploadMessage request) {
			Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient client = 
				new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient("upload");
            
			try
			{
                // The request stream goes to the service as the message body.
                string fileId = client.SynchronousUpload(request.ApplicationId, request.Attributes, 
                    request.ContentLength, request.ScopingId, request.Stream);
                Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.SynchronousFileUploadResponseMessage
				valueToReturn = new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.SynchronousFileUploadResponseMessage() { FileId = fileId};
				// The response is built before Close, so if Close throws the caller gets the
				// exception instead of the id.
				client.Close();
				return valueToReturn;
			}
			catch (System.Exception)
			{
				client.Abort();
				throw;
			}
		}
		/// <summary>
		/// Returns the service's string unchanged.
		/// </summary>
		public string UploadStart(string applicationId, string scopingId, long contentLength, System.Collections.Generic.Dictionary<string, object> attributes, string finishedCallbackUrl) {
			Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient client = 
				new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient("upload");
            
			try
			{
			string result = client.UploadStart(applicationId, scopingId, contentLength, attributes, finishedCallbackUrl);
			client.Close();
			return result;
			}
			catch (System.Exception)
			{
				client.Abort();
				throw;
			}
		}
		/// <summary>
		/// The generated client's UploadChunk returns nothing, so a new empty UploadChunkResponse
		/// is returned once the call and Close succeed.
		/// </summary>
		public Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.UploadChunkResponse UploadChunk(Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadMessage request) {
			Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient client = 
				new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient("upload");
            
			try
			{
				// The upload id and stream are taken from the request message and passed on
				// separately.
				client.UploadChunk(request.UploadId, request.Stream);
				client.Close();
				return new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.UploadChunkResponse();
			}
			catch (System.Exception)
			{
				client.Abort();
				throw;
			}
		}
		/// <summary>
		/// Same call, Close, Abort-and-rethrow steps; nothing is returned.
		/// </summary>
		public void UploadFinish(string uploadId) {
			Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient client = 
				new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileUploadServiceClient("upload");
            
			try
			{
			client.UploadFinish(uploadId);
			client.Close();
			}
			catch (System.Exception)
			{
				client.Abort();
				throw;
			}
		}
    }
}
