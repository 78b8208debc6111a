/*
 * Forwards file deletion, attribute updates and lookups to the remote files service, creating a
 * new WCF client on the "files" endpoint configuration for every call. Each method follows the
 * same pattern: make the call, Close on success, and on any exception, including one thrown by
 * Close itself, Abort and rethrow so the caller sees the original error.
 */
namespace Autodesk.Social.Services.Files.ServiceContracts.Client
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Social.Services.Files.ServiceContracts.Client.Internals;



    public class FilesServiceClient : IFilesService
    {
        public void DeleteFile(String fileId)
        {
            Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient client = new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient("files");
            try
            {
                client.DeleteFile(fileId);
                client.Close();
            }
            catch (Exception)
            {
                // Abort is used instead of Close because Close on a faulted WCF channel throws
                // again and would hide the first exception.
                client.Abort();
                throw;
            }
        }

        public void UpdateFileAttributes(String fileId, Dictionary<String, Object> newAttributeValues)
        {
            Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient client = new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient("files");
            try
            {
                client.UpdateFileAttributes(fileId, newAttributeValues);
                client.Close();
            }
            catch (Exception)
            {
                client.Abort();
                throw;
            }
        }

        public FileElement[] GetFilesThatMatchAttributes(String applicationId, String scopingId, Dictionary<String, Object> attributeValuesToMatch)
        {
            Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient client = new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient("files");
            try
            {
                // The result is read before Close, so a failure while closing discards it and
                // throws instead.
                FileElement[] files = client.GetFilesThatMatchAttributes(applicationId, scopingId, attributeValuesToMatch);
                client.Close();
                return files;
            }
            catch (Exception)
            {
                client.Abort();
                throw;
            }
        }

        public FileElement GetFileById(String id)
        {
            Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient client = new Autodesk.Social.Services.Files.ServiceContracts.Client.Internals.FilesServiceClient("files");
            try
            {
                // A failure while closing reaches the catch as well, so the file read here is only
                // returned after a clean Close.
                FileElement file = client.GetFileById(id);
                client.Close();
                return file;
            }
            catch (Exception)
            {
                client.Abort();
                throw;
            }
        }
    }
}
