/*
 * Provides generic create, update, delete and query helpers that derived repositories run against
 * one document database. Each document is tagged with a "type" field holding the CLR type name,
 * and lookups by id also match on that field, so an id only resolves to documents of the requested
 * type. The database is looked up through the factory and settings on first use, created if
 * absent, and cached in _database. ExecuteQuery clears that cache and retries once when a query
 * reports a missing resource. Updates fetch the stored document by id and revision through a
 * retrying matcher before revising it, then write the resulting id and revision back onto the
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Social.Core;

namespace Autodesk.Social.DocumentDatabase.RepositoryImplementation
{
    public class RepositoryBase
    {
        /// <summary>
        /// Name of the field that adds and updates set, and id lookups match, to
        /// typeof(T).ToString(), the namespace-qualified name of the entity type.
        /// </summary>
        public static string TypeFieldName { get { return "type"; } }

        protected IDatabaseSettings DatabaseSettings { get; private set; }
        protected IQueryFactory QueryFactory { get; private set; }
        protected IDocumentDatabaseFactory DocumentDatabaseFactory { get; private set; }

        /// <summary>
        /// Cached database handle filled by GetDatabase; ExecuteQuery sets it back to null so the
        /// next call looks the database up again.
        /// </summary>
        private IDocumentDatabase _database;

        protected RepositoryBase( IDocumentDatabaseFactory databaseFactory, IDatabaseSettings settings, IQueryFactory queryFactory)
        {
            DatabaseSettings = settings;
            QueryFactory = queryFactory;
            DocumentDatabaseFactory = databaseFactory;
        }

        /// <summary>
        /// Stores newObject as a new document tagged with its type, then copies the id and revision
        /// returned by CreateDocument back onto the same instance, which a later
        /// UpdateObjectInDatabase needs for its lookup.
        /// </summary>
        protected void AddObjectToDatabase<T>(T newObject) where T : class, IIdAndRevisionGetterAndSetter
        {
            var fields = new Dictionary<string, object>
                {
                    {TypeFieldName, typeof (T).ToString()}
                };

            DocumentCreationInfo info = GetDatabase().CreateDocument(newObject, fields);
            newObject.SetIdFromDocumentCreation(info.Id, info.Revision);
        }

        /// <summary>
        /// The matcher accepts a document only when both its id and revision equal the object's; a
        /// null result raises CoreException naming the type and id.
        /// </summary>
        protected void UpdateObjectInDatabase<T>(T objectToUpdate, IDictionary<string, object> attributeFields) where T : class, IIdAndRevisionGetterAndSetter
        {
            Type objectType = typeof(T);
            IDocumentDatabaseQuery query = QueryFactory.CreateByDocumentIdAndRevisionQuery(objectToUpdate.Id, objectToUpdate.Revision);

            var retryingQueryMatcher = new RetryingQueryWithIdAndRevisionMatch(GetDatabase(), query, objectToUpdate.Id, objectToUpdate.Revision);
            IDocument document = retryingQueryMatcher.RetrieveData();

            if (document == null)
            {
                throw new CoreException(string.Format("No documents match the {0} id: {1}", objectType.Name, objectToUpdate.Id));
            }

            //add the type to the attribute to make sure it is set correctly on update
            var fields = attributeFields != null ? new Dictionary<string, object>(attributeFields) : new Dictionary<string, object>();
            // The caller's dictionary is copied rather than changed, and any "type" entry it holds
            // is overwritten with the real type name; a null dictionary gives a map holding only
            // the type.
            fields[RepositoryBase.TypeFieldName] = objectType.ToString();

            document.ReviseDocument(objectToUpdate, fields );
            // Reads Id and Revision from the document after ReviseDocument, so the object carries
            // the values the document reports once revised, ready for the next update.
            objectToUpdate.SetIdFromDocumentCreation(document.Id, document.Revision);
        }

        /// <summary>
        /// Matches on both _id and type, so an id belonging to another entity type is not found and
        /// raises ResourceNotFoundException; every matching document is deleted.
        /// </summary>
        protected void DeleteObjectInDatabase<T>(string docId)
        {
            var fieldValuesForMultipleFieldSearch = new Dictionary<string, object>
                {
                    {"_id", docId},
                    {TypeFieldName, typeof (T).ToString()}
                };

            IDocumentDatabaseQuery query = QueryFactory.CreateMultipleFieldQuery( fieldValuesForMultipleFieldSearch );
            IEnumerable<IDocument> documents = query.Execute(GetDatabase(), null);

            if (documents.Count() == 0)
            {
                throw new ResourceNotFoundException("Could not find document with id " + docId + " to delete");
            }

            foreach (IDocument doc in documents)
            {
                doc.Delete();
            }
        }

        /// <summary>
        /// Returns a sequence rather than one object: zero or more results of the _id plus type
        /// query, run through ExecuteQuery and so with its single retry.
        /// </summary>
        protected IEnumerable<T> GetObjectByDocId<T>(string docId) where T : class, IIdAndRevisionGetterAndSetter, new()
        {
            IDictionary<string, object> fields = new Dictionary<string, object>
            { 
                {"_id", docId },
                {TypeFieldName, typeof (T).ToString()}
            };

            IDocumentDatabaseQuery query = QueryFactory.CreateMultipleFieldQuery(fields);
            return ExecuteQuery<T>(query, null);
        }

        /// <summary>
        /// Unlike GetObjectByDocId this does not filter on the type field and does not go through
        /// ExecuteQuery's retry; paging is handed to the query. Select is lazy, so documents are
        /// deserialized only as the result is enumerated.
        /// </summary>
        protected IEnumerable<T> GetObjectsById<T>(
            IEnumerable<string> ids,
            PagingAndSortingInfo pagingAndSortingInfo) where T : class, IIdAndRevisionGetterAndSetter, new()
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            IDocumentDatabaseQuery query = QueryFactory.CreateByMultipleIdsQuery(ids);
            IEnumerable<IDocument> documents = query.Execute(GetDatabase(), pagingAndSortingInfo);

            return documents.Select(d => d.DeserializeToObject<T>());
        }

        /// <summary>
        /// Runs the query once; on ResourceNotFoundException it drops the cached database and runs
        /// it again against a freshly looked-up one. A second failure propagates to the caller.
        /// </summary>
        protected IEnumerable<T> ExecuteQuery<T>(IDocumentDatabaseQuery query, PagingAndSortingInfo pagingAndSortingInfo) where T : class, IIdAndRevisionGetterAndSetter, new()
        {
            try
            {
                return QueryExecutor.ExecuteQueryWithCorrectTypeReturnedFromQuery<T>(GetDatabase(), query, pagingAndSortingInfo);
            }
            catch (ResourceNotFoundException)
            {
                //an entry might have been added/removed to the db after the db was retrieved.
                //In that case, retry one more time with a new db
                _database = null;

                return QueryExecutor.ExecuteQueryWithCorrectTypeReturnedFromQuery<T>(GetDatabase(), query, pagingAndSortingInfo);
            }
        }

        protected static T CreateResult<T>(IDocument doc) where T : class, IIdAndRevisionGetterAndSetter, new()
        {
            return QueryExecutor.CreateResult<T>(doc);
        }

        /// <summary>
        /// Resolved from the factory on every access, not cached; virtual, so a subclass may return
        /// another server.
        /// </summary>
        protected virtual IDocumentDatabaseServer Server
        {
            get
            {
                return DocumentDatabaseFactory.GetServer(DatabaseSettings.DocumentDatabaseServer);
            }
        }

        /// <summary>
        /// Finds the configured database by name, creating it when no match exists, and caches the
        /// first match until ExecuteQuery clears it.
        /// </summary>
        protected virtual IDocumentDatabase GetDatabase()
        {
            if (_database == null)
            {
                string databaseName = DatabaseSettings.DatabaseName;
                IDocumentDatabaseServer server = Server;
                IDocumentDatabaseCollection databases = server.Databases;
                IEnumerable<IDocumentDatabase> databaseMatches = databases.WithName(databaseName);

                if (databaseMatches.Count() == 0)
                {
                    // A failed create is ignored and the list read again; if the database still
                    // does not appear, First throws InvalidOperationException.
                    try
                    {
                        server.CreateDatabase(databaseName);
                    }
                    catch (DocumentDatabaseException)
                    {
                        //The database might be created asynchronously so retry with the new list of existing databases
                    }
                    databaseMatches = server.Databases.WithName(databaseName);
                }

                _database = databaseMatches.First();
            }

            return _database;
        }

        /// <summary>
        /// Sorts, then skips, then takes, all in memory; a null info returns the documents
        /// unchanged. Example: StartIndex 20 and ItemsPerPage 10 sort first, skip 20 and yield at
        /// most documents 21 to 30 of the sorted order.
        /// </summary>
        protected static IEnumerable<IDocument> ApplyPagingAndSortingToDocumentList(
            PagingAndSortingInfo pagingAndSortingInfo,
            IEnumerable<IDocument> documents)
        {
            if (pagingAndSortingInfo == null)
            {
                return documents;
            }

            if (pagingAndSortingInfo.SupportsSorting)
            {
                if (pagingAndSortingInfo.SortOrder == SortOrder.Ascending)
                {
                    // A document lacking SortField gets a null key, which the default comparer
                    // orders before other values.
                    documents = documents.OrderBy(doc => _GetDocumentFieldValue(pagingAndSortingInfo.SortField, doc));
                }
                else
                {
                    documents = documents.OrderByDescending(doc => _GetDocumentFieldValue(pagingAndSortingInfo.SortField, doc));
                }
            }

            if (pagingAndSortingInfo.StartIndex > 0)
            {
                documents = documents.Skip(pagingAndSortingInfo.StartIndex);
            }

            // ItemsPerPage equal to IncludeAllItemsConstant means no limit, so Take is not
            // applied.
            if (pagingAndSortingInfo.ItemsPerPage != PagingAndSortingInfo.IncludeAllItemsConstant)
            {
                documents = documents.Take(pagingAndSortingInfo.ItemsPerPage);
            }

            return documents;
        }

        private static object _GetDocumentFieldValue(string fieldName, IDocument doc)
        {
            object val;

            if (doc.Fields.TryGetValue(fieldName, out val))
            {
                return val;
            }

            return null;
        }

        /// <summary>
        /// Hooks for the base retrying retriever: GetData runs the query once, IsDataValid accepts
        /// only a document whose id and revision equal the captured pair, and
        /// GetValueForInvalidData supplies null for a rejected result.
        /// </summary>
        private class RetryingQueryWithIdAndRevisionMatch : RetryingDataRetrieverTemplate<IDocument>
        {
            private readonly IDocumentDatabase _database;
            private readonly IDocumentDatabaseQuery _query;
            private readonly string _id;
            private readonly string _revision;

            public RetryingQueryWithIdAndRevisionMatch(
                IDocumentDatabase database,
                IDocumentDatabaseQuery query,
                string id,
                string revision) : base(null)
            {
                _database = database;
                _query = query;
                _id = id;
                _revision = revision;
            }

            public override IDocument GetData()
            {
                IEnumerable<IDocument> docs = _query.Execute(_database, null);
                // More than one match for one id raises CoreException instead of picking one; no
                // match returns null.
                if (docs.Count() > 1)
                {
                    throw new CoreException(String.Format("Multiple documents match id: {0}", _id));
                }
                return docs.FirstOrDefault();
            }

            public override bool IsDataValid(IDocument doc)
            {
                return doc != null && doc.Id == _id && doc.Revision == _revision;
            }

            public override IDocument GetValueForInvalidData()
            {
                return null;
            }
        }
    }
}
