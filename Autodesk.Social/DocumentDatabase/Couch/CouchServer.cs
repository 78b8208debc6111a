/*
 * Lists, creates and deletes databases on a CouchDB-style server, using the factory to wrap each
 * listed name as a database object.
 */
using System.Linq;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// A CouchDB-style server at a URL; its databases are listed from _all_dbs.
    /// </summary>
    internal class CouchServer : IDocumentDatabaseServer
    {
        private readonly IDocumentDatabaseFactory _factory;

        public CouchServer(IDocumentDatabaseFactory factory, string serverUrl)
        {
            _factory = factory;
            Name = serverUrl.TrimEnd('/') + "/";
        }

        public string Name { get; private set; }

        public IDocumentDatabaseCollection Databases
        {
            get
            {
                var names = (object[]) CouchConnection.Send("GET", Name + "_all_dbs", null);
                // All names come in one request; AsQueryable runs over this in-memory list, so any
                // later filtering happens locally.
                return _factory.CreateDatabaseCollection(names.Select(n => _factory.CreateDatabase(Name, (string) n)).AsQueryable());
            }
        }

        public void CreateDatabase(string databaseName)
        {
            // PUT creates and the DELETE below removes; the name is escaped into one path segment
            // and no body is sent.
            CouchConnection.Send("PUT", Name + CouchConnection.Escape(databaseName), null);
        }

        public void DeleteDatabase(string databaseName)
        {
            CouchConnection.Send("DELETE", Name + CouchConnection.Escape(databaseName), null);
        }
    }
}
