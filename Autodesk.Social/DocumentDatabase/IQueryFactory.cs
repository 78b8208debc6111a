/*
 * Builds prepared queries that are run later through IDocumentDatabaseQuery.Execute against a
 * database with paging settings. The methods cover matching one field, a range on one field,
 * several fields at once, document ids with or without a revision, and prefix matches. Some
 * multi-field variants change how results come back: aggregation on an id field, a bulk get over a
 * list of values, grouping by a field, and joins from a primary query.
 */
using System.Collections.Generic;

namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IQueryFactory
    {
        IDocumentDatabaseQuery CreateSingleFieldQuery(string fieldName, string fieldValue);
        /// <summary>
        /// Both range bounds are passed as strings.
        /// </summary>
        IDocumentDatabaseQuery CreateSingleFieldRangeQuery(string fieldName, string firstValue, string lastValue);
        IDocumentDatabaseQuery CreateMultipleFieldQuery(IDictionary<string, object> queryValues);
        IDocumentDatabaseQuery CreateMultipleFieldQueryWithIdFieldAggregation(IDictionary<string, object> queryValues, string fieldToAggregate);
        /// <summary>
        /// Matches queryValues and also fetches in bulk on fieldToDoBulkGetOn using each value in
        /// fieldValues.
        /// </summary>
        IDocumentDatabaseQuery CreateMultipleFieldQueryWithBulkGet(IDictionary<string, object> queryValues, string fieldToDoBulkGetOn, IEnumerable<object> fieldValues);
        IDocumentDatabaseQuery CreateMultipleFieldQueryWithGrouping(IDictionary<string, object> queryValues, string fieldToGroupBy);
        IDocumentDatabaseQuery CreateMultipleFieldJoinedQuery(PrimaryQueryInfoForJoin primaryQueryInfo, IEnumerable<JoinInfo> joins);
        IDocumentDatabaseQuery CreateByDocumentIdQuery(string documentId);
        IDocumentDatabaseQuery CreateByDocumentIdAndRevisionQuery(string documentId, string revision);
        IDocumentDatabaseQuery CreateStartsWithQuery(IDictionary<string, object> queryValues, string startsWithField, string searchString);
        /// <summary>
        /// Takes the same arguments as CreateStartsWithQuery.
        /// </summary>
        IDocumentDatabaseQuery CreateSingleWordStartsWithQuery(IDictionary<string, object> queryValues, string startsWithField, string searchString);
        IDocumentDatabaseQuery CreateByMultipleIdsQuery(IEnumerable<string> documentIds);
    }
}
