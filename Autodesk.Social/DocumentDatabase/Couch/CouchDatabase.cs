/*
 * Talks to one database of a CouchDB-style server over HTTP through CouchConnection.Send, reading
 * replies as dictionaries and arrays. Reads list documents through _all_docs, fetch one by id, or
 * search with a Mango selector; writes go through POST, PUT or _bulk_docs, and every write reply
 * passes through _CreationInfo, which turns an error reply into an exception and a success into
 * the new id and revision.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// One database on a CouchDB-style server; the store assigns ids unless one is given.
    /// </summary>
    internal class CouchDatabase : IDocumentDatabase
    {
        public CouchDatabase(string server, string name)
        {
            // Exactly one trailing slash is kept, so "srv//" and "srv" both become "srv/" and the
            // database name can be appended directly.
            Server = server.TrimEnd('/') + "/";
            Name = name;
        }

        public string Name { get; private set; }
        public string Server { get; private set; }

        internal string Url
        {
            // Names and ids are escaped so each stays a single URL path segment.
            get { return Server + CouchConnection.Escape(Name); }
        }

        internal string DocumentUrl(string id)
        {
            return Url + "/" + CouchConnection.Escape(id);
        }

        /// <summary>
        /// Every document but the design documents.
        /// </summary>
        public IEnumerable<IDocument> Documents
        {
            get
            {
                // include_docs brings each document's body in the same request; design documents
                // are skipped, and ToList makes the request happen once, when the property is
                // read.
                var result = (Dictionary<string, object>) CouchConnection.Send("GET", Url + "/_all_docs?include_docs=true", null);
                return ((object[]) result["rows"]).Cast<Dictionary<string, object>>()
                    .Where(row => !((string) row["id"]).StartsWith("_design/"))
                    .Select(row => (IDocument) new CouchDocument(this, (Dictionary<string, object>) row["doc"]))
                    .ToList();
            }
        }

        public DocumentCreationInfo CreateDocument(IDictionary<string, object> fields)
        {
            // POST to the database itself lets the store assign the id.
            return _CreationInfo(CouchConnection.Send("POST", Url, fields));
        }

        public DocumentCreationInfo CreateDocument(object objectToAdd, Dictionary<string, object> additionalFields)
        {
            return CreateDocument(CouchConnection.ToFields(objectToAdd, additionalFields));
        }

        public DocumentCreationInfo CreateDocumentWithId(string id, object objectToAdd, Dictionary<string, object> additionalFields)
        {
            return _CreationInfo(CouchConnection.Send("PUT", DocumentUrl(id), CouchConnection.ToFields(objectToAdd, additionalFields)));
        }

        /// <summary>
        /// An empty Id lets the store pick one.
        /// </summary>
        public IEnumerable<DocumentCreationInfo> AddDocumentsInBulk(IEnumerable<BulkAddInfo> objectsToAdd)
        {
            var docs = objectsToAdd.Select(o =>
                {
                    // Copied so the caller's field dictionary is not given an _id.
                    var fields = new Dictionary<string, object>(o.Fields);
                    if (!string.IsNullOrEmpty(o.Id))
                    {
                        fields["_id"] = o.Id;
                    }
                    return fields;
                }).ToArray();
            var results = (object[]) CouchConnection.Send("POST", Url + "/_bulk_docs", new Dictionary<string, object> { { "docs", docs } });
            // CouchDB answers with one result per document in request order; a document whose
            // result holds an error makes the whole call throw, though the other documents may
            // already be stored.
            return results.Select(r => _CreationInfo(r)).ToList();
        }

        /// <summary>
        /// Documents matching a Mango selector, all of them.
        /// </summary>
        internal IEnumerable<IDocument> Find(IDictionary<string, object> selector)
        {
            // CouchDB's _find returns 25 documents unless a limit is set, so the limit is raised
            // to int.MaxValue to get them all.
            var query = new Dictionary<string, object> { { "selector", selector }, { "limit", int.MaxValue } };
            var result = (Dictionary<string, object>) CouchConnection.Send("POST", Url + "/_find", query);
            return ((object[]) result["docs"]).Select(d => (IDocument) new CouchDocument(this, (Dictionary<string, object>) d)).ToList();
        }

        /// <summary>
        /// The document with this id, at this revision when one is given; none when there is none.
        /// </summary>
        internal IEnumerable<IDocument> Get(string id, string revision)
        {
            try
            {
                string url = DocumentUrl(id) + (revision != null ? "?rev=" + CouchConnection.Escape(revision) : "");
                var doc = (Dictionary<string, object>) CouchConnection.Send("GET", url, null);
                return new IDocument[] { new CouchDocument(this, doc) };
            }
            catch (ResourceNotFoundException)
            {
                return new IDocument[0];
            }
        }

        private static DocumentCreationInfo _CreationInfo(object result)
        {
            var fields = (Dictionary<string, object>) result;
            // Any reply carrying an error key, such as a conflict, becomes a
            // DocumentDatabaseException holding the serialized reply.
            if (fields.ContainsKey("error"))
            {
                throw new DocumentDatabaseException(CouchConnection.Serializer.Serialize(fields));
            }
            return new DocumentCreationInfo { Id = (string) fields["id"], Revision = (string) fields["rev"] };
        }
    }
}
