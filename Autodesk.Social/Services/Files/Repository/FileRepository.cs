/*
 * Stores, finds and deletes File records in the document database through RepositoryBase. Writes
 * send the file's Attributes as document fields, stamped with the File type name by
 * _GetDocumentFields. CreateFile lets the database pick the Id and then copies the Id and Revision
 * back onto the file, while RestoreFile reuses the Id the file already holds. Lookups build
 * field-match queries through the query factory, and each delete must match both Id and Revision.
 */
using System;
using System.Collections.Generic;
using Autodesk.Social.DocumentDatabase;
using Autodesk.Social.DocumentDatabase.RepositoryImplementation;
using System.Linq;

namespace Autodesk.Social.Services.Files.Repository
{
    internal class FileRepository : RepositoryBase, IFileRepository
    {
        #region Public

        public FileRepository(IDocumentDatabaseFactory databaseFactory, IDatabaseSettings settings, IQueryFactory queryFactory)
            : base(databaseFactory, settings, queryFactory)
        {
        }


        public void CreateFile(File file)
        {
            DocumentCreationInfo docInfo = this.GetDatabase().CreateDocument(file, _GetDocumentFields(file));
            file.SetIdFromDocumentCreation(docInfo.Id, docInfo.Revision);
        }

        public void RestoreFile(File file)
        {
            this.GetDatabase().CreateDocumentWithId(file.Id, file, _GetDocumentFields(file));
        }

        public void UpdateFile(File file)
        {
            this.UpdateObjectInDatabase(file, file.Attributes);
        }

        public bool DeleteFile(File file)
        {
            // Returns false when no document has this Id and Revision or when the delete reports a
            // changed revision, and true only when the delete goes through.
            return _DeleteObjectByIdAndRevision(file.Id, file.Revision);
        }

        public File GetFileById(string id)
        {
            // Yields null when no document has this id.
            return this.GetObjectByDocId<File>(id).FirstOrDefault();
        }

        public IEnumerable<File> GetFilesByAttributes(string applicationId, string scopingId, IEnumerable<KeyValuePair<string, object>> attributeValues, PagingAndSortingInfo pagingAndSortingInfo)
        {
            Dictionary<string, object> attributesToMatch = new Dictionary<string, object>();
            foreach (var pair in attributeValues)
                attributesToMatch.Add(pair.Key, pair.Value);

            // These are set after the caller's pairs, so they override any ApplicationId or
            // ScopingId the caller passed; with an empty scopingId, a ScopingId pair supplied by
            // the caller stays in the query.
            attributesToMatch[File.FieldName_ApplicationId] = applicationId;
            // if scopingId specifed, add it to the attribute set.  If it's not sepcified, it still belongs
            // to the application, but just not scoping any further
            if (string.IsNullOrEmpty(scopingId) == false)
            {
                attributesToMatch[File.FieldName_ScopingId] = scopingId;
            }

            IDocumentDatabaseQuery query = this.QueryFactory.CreateMultipleFieldQuery(attributesToMatch);
            return this.ExecuteQuery<File>(query, pagingAndSortingInfo);
        }

        public IEnumerable<File> FilesByUploadStatus(UploadStatus status)
        {
            Dictionary<string, object> attributesToMatch = new Dictionary<string, object>()
            { {TypeFieldName, typeof(File).ToString()}, { File.FieldName_UploadStatus, status } };
            IDocumentDatabaseQuery query = this.QueryFactory.CreateMultipleFieldQuery(attributesToMatch);
            return this.ExecuteQuery<File>(query, null);
        }

        #endregion
        #region Private Methods
        private static Dictionary<string, object> _GetDocumentFields(File file)
        {
            // As in UpdateObjectInDatabase: the type is set after the attributes are copied, so a
            // restored record that still carries its "type" keeps it.
            var docFields = file.Attributes != null ? new Dictionary<string, object>(file.Attributes) : new Dictionary<string, object>();
            // The indexer replaces any type value already present in the attributes, so the stored
            // type is always typeof(File).ToString().
            docFields[TypeFieldName] = typeof(File).ToString();
            return docFields;
        }

        private bool _DeleteObjectByIdAndRevision(string id, string revision)
        {
            IDocumentDatabaseQuery query = QueryFactory.CreateByDocumentIdAndRevisionQuery(id, revision);
            IEnumerable<IDocument> docs = query.Execute(GetDatabase(), null);
            // More than one match for a single Id and Revision is treated as a data error and
            // thrown before anything is deleted.
            if (docs.Count() > 1)
            {
                throw new FilesException("Multiple documents matched the same docId and revision");
            }
            else if (docs.Count() == 0)
            {
                return false;
            }

            try
            {
                docs.First().Delete();
            }
            catch (BadRevisionException)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
