/*
 * Builds the document database objects from plain values: a server from its URL, a database from
 * server URL and name, and a document from its stored id, revision and fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDocumentDatabaseFactory
    {
        IDocumentDatabaseServer GetServer(string serverUrl);
        /// <summary>
        /// Wraps an existing IQueryable of databases so it gains WithName filtering.
        /// </summary>
        IDocumentDatabaseCollection CreateDatabaseCollection(IQueryable<IDocumentDatabase> collection);
        IDocumentDatabase CreateDatabase(string serverUrl, string databaseName);
        IDocument CreateDocument(string serverUrl, string databaseName, string id, string revision, IEnumerable<KeyValuePair<string, object>> fields);
    }
}
