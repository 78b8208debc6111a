/*
 * A prepared query that is run later against a chosen database.
 */
using System.Collections.Generic;

namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDocumentDatabaseQuery
    {
        /// <summary>
        /// Paging and sort settings are applied when the query runs.
        /// </summary>
        IEnumerable<IDocument> Execute(IDocumentDatabase database, PagingAndSortingInfo pagingAndSortingInfo);
    }
}
