/*
 * Storage contract for file records: create, restore, update, delete, and lookup by id, attributes
 * or upload status.
 */
using System.Collections.Generic;
using Autodesk.Social.DocumentDatabase;

namespace Autodesk.Social.Services.Files.Repository
{
    public partial interface IFileRepository
    {
        void CreateFile(File file);
        void RestoreFile(File file);
        void UpdateFile(File file);
        /// <summary>
        /// Returns a bool result of the delete.
        /// </summary>
        bool DeleteFile(File file);

        File GetFileById(string id);
        /// <summary>
        /// Attribute matches are scoped by application and scoping id, and results are paged and
        /// sorted.
        /// </summary>
        IEnumerable<File> GetFilesByAttributes(string applicationId, string scopingId,
                                               IEnumerable<KeyValuePair<string, object>> attributeValues,
                                               PagingAndSortingInfo pagingAndSortingInfo
            );

        /// <summary>
        /// Lists files in one UploadStatus.
        /// </summary>
        IEnumerable<File> FilesByUploadStatus(UploadStatus status);
    }
}
