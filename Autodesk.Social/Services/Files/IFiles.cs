/*
 * File service facade with two upload paths and file metadata operations. The chunked path starts
 * an upload and receives a string, then sends chunks, and finishes or aborts by upload id;
 * SynchronousUpload sends the whole stream in one message. Files are then read, deleted,
 * re-attributed or searched by id or by application, scope and attributes.
 */
using System.Collections.Generic;
using System.IO;

using Autodesk.Social.Services.Files.ServiceContracts;

namespace Autodesk.Social.Services.Files
{
	public partial interface IFiles
	{
		/// <summary>
		/// contentLength is declared up front, before any chunk arrives; attributes become the
		/// file's metadata.
		/// </summary>
		string UploadStart(string applicationId, string scopingId, long contentLength, Dictionary<string, object> attributes, string finishedCallbackUrl);
		void UploadChunk(string uploadId, Stream chunkStream);
		void UploadFinish(string uploadId);
		SynchronousFileUploadResponseMessage SynchronousUpload(SynchronousFileUploadMessage message);
		/// <summary>
		/// The returned message is IDisposable and owns the content stream, so the caller disposes
		/// it after reading.
		/// </summary>
		FileDownloadMessageStream GetFileContents(string fileId);
	    void AbortUpload(string uploadId);

        FileElement GetFileById(string id);
        void DeleteFile(string id);
        void UpdateFileAttributes(string fileId, Dictionary<string, object> newAttributeValues);
        /// <summary>
        /// Matches on application and scoping ids plus the given attribute values.
        /// </summary>
        IEnumerable<FileElement> GetFilesThatMatchAttributes(string applicationId, string scopingId,
                                                             IDictionary<string, object> attributeValuesToMatch);
	}
}
