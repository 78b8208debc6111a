/*
 * Turns repository-level queries into DocumentDatabaseQuery objects for a CouchDB-style database.
 * Most become one Mango selector sent to _find, built from the caller's field values plus one
 * condition such as $in, $regex or a range; id lookups read the document directly, and
 * aggregation, grouping and joins run further _find calls or group the results in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Social.DocumentDatabase.RepositoryImplementation;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// Queries as Mango selectors (_find) or, by id, as document reads.
    /// </summary>
    public class QueryFactory : IQueryFactory
    {
        public IDocumentDatabaseQuery CreateSingleFieldQuery(string fieldName, string fieldValue)
        {
            return _Find(new Dictionary<string, object> { { fieldName, fieldValue } });
        }

        public IDocumentDatabaseQuery CreateSingleFieldRangeQuery(string fieldName, string firstValue, string lastValue)
        {
            // Both ends are inclusive: firstValue "a" and lastValue "c" match "a", "b" and "c" but
            // not "ca", which sorts after "c".
            return _Find(new Dictionary<string, object> { { fieldName, new Dictionary<string, object> { { "$gte", firstValue }, { "$lte", lastValue } } } });
        }

        public IDocumentDatabaseQuery CreateMultipleFieldQuery(IDictionary<string, object> queryValues)
        {
            return _Find(queryValues);
        }

        /// <summary>
        /// The matching documents' fieldToAggregate values are ids; those documents are returned.
        /// </summary>
        public IDocumentDatabaseQuery CreateMultipleFieldQueryWithIdFieldAggregation(IDictionary<string, object> queryValues, string fieldToAggregate)
        {
            return new DocumentDatabaseQuery(db =>
                {
                    // First pass: each matching document's fieldToAggregate value, nulls dropped
                    // and duplicates removed, is taken as an id; the second _find fetches those
                    // ids, and finds none when the list is empty.
                    var ids = db.Find(queryValues).Select(d => _FieldValue(d, fieldToAggregate)).Where(id => id != null).Distinct().ToArray();
                    return db.Find(_With(new Dictionary<string, object>(), "_id", _In(ids)));
                });
        }

        public IDocumentDatabaseQuery CreateMultipleFieldQueryWithBulkGet(IDictionary<string, object> queryValues, string fieldToDoBulkGetOn, IEnumerable<object> fieldValues)
        {
            // fieldValues is read once, when the query is created.
            return _Find(_With(queryValues, fieldToDoBulkGetOn, _In(fieldValues.ToArray())));
        }

        /// <summary>
        /// One matching document for each value of fieldToGroupBy.
        /// </summary>
        public IDocumentDatabaseQuery CreateMultipleFieldQueryWithGrouping(IDictionary<string, object> queryValues, string fieldToGroupBy)
        {
            // Grouping happens in memory after one _find; documents lacking the field form one
            // group under null, and which document stands for a group follows the order _find
            // returns.
            return new DocumentDatabaseQuery(db => db.Find(queryValues).GroupBy(d => _FieldValue(d, fieldToGroupBy)).Select(g => g.First()).ToList());
        }

        /// <summary>
        /// Each primary document gets, under MappedFieldName, the fields of the documents of type
        /// TypeValue whose FieldName holds its id.
        /// </summary>
        public IDocumentDatabaseQuery CreateMultipleFieldJoinedQuery(PrimaryQueryInfoForJoin primaryQueryInfo, IEnumerable<JoinInfo> joins)
        {
            var selector = _With(primaryQueryInfo.QueryValues, primaryQueryInfo.TypeFieldName, primaryQueryInfo.TypeFieldValue);
            return new DocumentDatabaseQuery(db =>
                {
                    // One _find for the primaries, then one more for each primary and each join,
                    // so three primaries and two joins make seven requests.
                    var documents = db.Find(selector);
                    foreach (IDocument document in documents)
                    {
                        foreach (JoinInfo join in joins)
                        {
                            var joined = new Dictionary<string, object> { { RepositoryBase.TypeFieldName, join.TypeValue }, { join.FieldName, document.Id } };
                            // The joined documents' fields are stored on the primary document
                            // itself, replacing any field already under MappedFieldName.
                            document.Fields[join.MappedFieldName] = db.Find(joined).Select(d => d.Fields).ToArray();
                        }
                    }
                    return documents;
                });
        }

        public IDocumentDatabaseQuery CreateByDocumentIdQuery(string documentId)
        {
            // An unknown id yields an empty result rather than an error, through Get.
            return new DocumentDatabaseQuery(db => db.Get(documentId, null));
        }

        public IDocumentDatabaseQuery CreateByDocumentIdAndRevisionQuery(string documentId, string revision)
        {
            return new DocumentDatabaseQuery(db => db.Get(documentId, revision));
        }

        public IDocumentDatabaseQuery CreateStartsWithQuery(IDictionary<string, object> queryValues, string startsWithField, string searchString)
        {
            // Regex.Escape makes the search text literal, so "a.b" matches only a real dot; ^ ties
            // it to the start of the field.
            return _Find(_With(queryValues, startsWithField, _Regex("^" + Regex.Escape(searchString))));
        }

        public IDocumentDatabaseQuery CreateSingleWordStartsWithQuery(IDictionary<string, object> queryValues, string startsWithField, string searchString)
        {
            // Matches at the start of the field or right after whitespace: "Jo" matches "Mary
            // Jones" but not "MaryJones".
            return _Find(_With(queryValues, startsWithField, _Regex("(^|\\s)" + Regex.Escape(searchString))));
        }

        public IDocumentDatabaseQuery CreateByMultipleIdsQuery(IEnumerable<string> documentIds)
        {
            return _Find(_With(new Dictionary<string, object>(), "_id", _In(documentIds.ToArray())));
        }

        private static IDocumentDatabaseQuery _Find(IDictionary<string, object> selector)
        {
            // The copy taken here means later changes to the caller's dictionary do not alter the
            // query.
            var copy = new Dictionary<string, object>(selector);
            return new DocumentDatabaseQuery(db => db.Find(copy));
        }

        private static IDictionary<string, object> _With(IDictionary<string, object> queryValues, string field, object condition)
        {
            // The indexer overwrites: the condition replaces any value the caller already gave for
            // that field.
            return new Dictionary<string, object>(queryValues) { [field] = condition };
        }

        private static object _In(object[] values)
        {
            return new Dictionary<string, object> { { "$in", values } };
        }

        private static object _Regex(string pattern)
        {
            return new Dictionary<string, object> { { "$regex", pattern } };
        }

        private static object _FieldValue(IDocument document, string field)
        {
            object value;
            return document.Fields.TryGetValue(field, out value) ? value : null;
        }
    }
}
