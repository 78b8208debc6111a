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
                Stream s;
                long l;
                Dictionary<string, object> d = client.DownloadFile(ref request.FileId, out l, out s);

                client.Close();
                return new FileDownloadMessageStream(d, request.FileId, l, s);
            }
            catch (Exception)
            {
                client.Abort();
                throw;
            }
        }
    }
    

}
