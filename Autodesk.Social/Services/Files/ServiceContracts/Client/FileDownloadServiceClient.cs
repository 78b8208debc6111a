/*
 * Downloads a file through a new inner client bound to the "download" endpoint configuration on
 * every call. It returns the file's attributes, id, length and content stream together as one
 * FileDownloadMessageStream. On any failure the client is aborted and the exception is rethrown.
 */
namespace Autodesk.Social.Services.Files.ServiceContracts.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Autodesk.Social.Services.Files.ServiceContracts.Client.Internals;



    public class FileDownloadServiceClient : IFileDownloadService
    {
        public Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileDownloadMessageStream DownloadFile(Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileDownloadMessage request)
        {
            Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileDownloadServiceClient client = new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FileDownloadServiceClient("download");
            try
            {
                Stream stream;
                long streamLength;
                // FileId is passed by ref, so the id in the returned message is whatever the call
                // left there. The caller must dispose the result, which closes the stream.
                Dictionary<string, object> attributes = client.DownloadFile(ref request.FileId, out streamLength, out stream);

                client.Close();
                return new FileDownloadMessageStream(attributes, request.FileId, streamLength, stream);
            }
            catch (Exception)
            {
                client.Abort();
                throw;
            }
        }
    }
    

}
