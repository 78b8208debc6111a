/*
 * Builds the CouchDB-style objects the rest of the code works with: servers, database collections,
 * databases and detached documents, each from a server URL and names.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// Builds the CouchDB-style server, database and document objects. An empty server URL means
    /// the one in the appSettings entry "DocumentDatabaseServer".
    /// </summary>
    public class DocumentDatabaseFactory : IDocumentDatabaseFactory
    {
        public const string ServerUrlSettingName = "DocumentDatabaseServer";

        public IDocumentDatabaseServer GetServer(string serverUrl)
        {
            // A null or empty URL falls back to the DocumentDatabaseServer app setting; if that
            // setting is missing too, CouchServer gets null and its TrimEnd throws
            // NullReferenceException.
            return new CouchServer(this, string.IsNullOrEmpty(serverUrl) ? ConfigurationManager.AppSettings[ServerUrlSettingName] : serverUrl);
        }

        public IDocumentDatabaseCollection CreateDatabaseCollection(IQueryable<IDocumentDatabase> collection)
        {
            return new DocumentDatabaseCollection(collection);
        }

        public IDocumentDatabase CreateDatabase(string serverUrl, string databaseName)
        {
            return new CouchDatabase(serverUrl, databaseName);
        }

        public IDocument CreateDocument(string serverUrl, string databaseName, string id, string revision, IEnumerable<KeyValuePair<string, object>> fields)
        {
            // The fields are copied into a new dictionary; a repeated key makes ToDictionary throw
            // ArgumentException.
            return new CouchDocument(new CouchDatabase(serverUrl, databaseName), id, revision, fields.ToDictionary(f => f.Key, f => f.Value));
        }
    }
}
