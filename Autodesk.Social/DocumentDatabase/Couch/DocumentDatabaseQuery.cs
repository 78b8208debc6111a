/*
 * Holds a search delegate over a CouchDB-style database and, when executed, runs it and then sorts
 * and pages the results in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// A search on a CouchDB-style database, run on Execute; paging and sorting are applied to
    /// its results.
    /// </summary>
    internal class DocumentDatabaseQuery : IDocumentDatabaseQuery
    {
        private readonly Func<CouchDatabase, IEnumerable<IDocument>> _search;

        public DocumentDatabaseQuery(Func<CouchDatabase, IEnumerable<IDocument>> search)
        {
            _search = search;
        }

        public IEnumerable<IDocument> Execute(IDocumentDatabase database, PagingAndSortingInfo pagingAndSortingInfo)
        {
            // Only CouchDatabase works here; any other IDocumentDatabase makes the cast throw
            // InvalidCastException.
            IEnumerable<IDocument> documents = _search((CouchDatabase) database);
            if (pagingAndSortingInfo == null)
            {
                return documents;
            }
            if (pagingAndSortingInfo.SupportsSorting)
            {
                // Documents without the sort field get a null key, which the default comparer puts
                // first when ascending.
                Func<IDocument, object> key = d => d.Fields.ContainsKey(pagingAndSortingInfo.SortField) ? d.Fields[pagingAndSortingInfo.SortField] : null;
                documents = pagingAndSortingInfo.SortOrder == SortOrder.Ascending ? documents.OrderBy(key) : documents.OrderByDescending(key);
            }
            // A negative StartIndex counts as 0; with StartIndex 10 and ItemsPerPage 5 the result
            // is the 11th to 15th documents.
            documents = documents.Skip(Math.Max(0, pagingAndSortingInfo.StartIndex));
            if (pagingAndSortingInfo.ItemsPerPage != PagingAndSortingInfo.IncludeAllItemsConstant)
            {
                documents = documents.Take(pagingAndSortingInfo.ItemsPerPage);
            }
            return documents.ToList();
        }
    }
}
