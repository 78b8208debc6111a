using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Social.DocumentDatabase.RepositoryImplementation
{
    /// <summary>
    /// Runs document queries and maps each result document onto T.
    /// </summary>
    internal static class QueryExecutor
    {
        /// <param name="database">
        ///     Document database from which to retrieve the data.
        /// </param>
        /// <param name="query">
        ///     The query to execute and return the collection of documents.
        /// </param>
        /// <param name="pagingAndSortingInfo">
        ///     Paging and sorting information need to fetch the data.
        /// </param>
        /// <typeparam name="T">
        ///     Type of data required as a result of query execution.
        /// </typeparam>
        /// <returns>
        ///     Collection of data of type T.
        /// </returns>
        internal static IEnumerable<T> ExecuteQueryWithCorrectTypeReturnedFromQuery<T>(IDocumentDatabase database, IDocumentDatabaseQuery query,
                                                                       PagingAndSortingInfo pagingAndSortingInfo)
            where T : class, IIdAndRevisionGetterAndSetter, new()
        {
            IEnumerable<IDocument> queryResults = query.Execute(database, pagingAndSortingInfo);

            // Select is lazy: documents are mapped only when the result is enumerated, and again
            // on each enumeration.
            return queryResults.Select(d => CreateResult<T>(d));
        }

        /// <summary>
        /// Types implementing ISettableFromDocument fill themselves from the document. Otherwise
        /// the new T is discarded and the document is deserialized into a fresh object instead.
        /// </summary>
        internal static T CreateResult<T>(IDocument doc) where T : class, IIdAndRevisionGetterAndSetter, new()
        {
            T result = new T();

            var settableResult = result as ISettableFromDocument;
            if (settableResult != null)
            {
                settableResult.InitFromDocument(doc);
                return result;
            }

            return doc.DeserializeToObject<T>();
        }
    }
}
