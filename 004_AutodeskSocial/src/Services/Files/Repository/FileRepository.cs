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

        protected FileRepository(IDocumentDatabaseFactory databaseFactory, IDatabaseSettings settings, IQueryFactory queryFactory)
            : base(databaseFactory, settings, queryFactory)
        {
        }


        public void CreateFile(File file)
        {
            var docFields = new Dictionary<string, object>() { { TypeFieldName, typeof(File).ToString() } };
            if (file.Attributes != null)
            {
                foreach (var pair in file.Attributes)
                    docFields.Add(pair.Key, pair.Value);
            }

            DocumentCreationInfo docInfo = this.GetDatabase().CreateDocument(file, docFields);
            file.SetIdFromDocumentCreation(docInfo.Id, docInfo.Revision);
        }

        public void RestoreFile(File file)
        {
            this.GetDatabase().CreateDocumentWithId(file.Id, file);
        }

        public void UpdateFile(File file)
        {
            this.UpdateObjectInDatabase(file, file.Attributes);
        }

        public bool DeleteFile(File file)
        {
            return _DeleteObjectByIdAndRevision(file.Id, file.Revision);
        }

        public File GetFileById(string id)
        {
            return this.GetObjectByDocId<File>(id).FirstOrDefault();
        }

        public IEnumerable<File> GetFilesByAttributes(string applicationId, string scopingId, IEnumerable<KeyValuePair<string, object>> attributeValues, PagingAndSortingInfo pagingAndSortingInfo)
        {
            Dictionary<string, object> attributesToMatch = new Dictionary<string, object>();
            foreach (var pair in attributeValues)
                attributesToMatch.Add(pair.Key, pair.Value);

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
            return this.ExecuteQuery<File>(query);
        }

        #endregion
        #region Private Methods
        private bool _DeleteObjectByIdAndRevision(string id, string revision)
        {
            IDocumentDatabaseQuery query = QueryFactory.CreateByDocumentIdAndRevisionQuery(id, revision);
            IEnumerable<IDocument> docs = query.Execute(GetDatabase());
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
