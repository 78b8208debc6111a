using System.Collections.Generic;
using System.Linq;
using Autodesk.Social.DocumentDatabase.RepositoryImplementation;

namespace Autodesk.Social.DocumentDatabase.Couch
{
    /// <summary>
    /// One stored version of a document. Fields holds everything but the store's own "_" fields.
    /// </summary>
    internal class CouchDocument : IDocument
    {
        private readonly CouchDatabase _database;

        public CouchDocument(CouchDatabase database, string id, string revision, Dictionary<string, object> fields)
        {
            _database = database;
            Id = id;
            Revision = revision;
            Fields = fields;
        }

        public CouchDocument(CouchDatabase database, Dictionary<string, object> json)
            : this(database, (string) json["_id"], (string) json["_rev"],
                   json.Where(f => !f.Key.StartsWith("_")).ToDictionary(f => f.Key, f => f.Value))
        {
        }

        public string Id { get; private set; }
        public string Revision { get; private set; }
        public Dictionary<string, object> Fields { get; private set; }

        /// <summary>
        /// Writes over this revision; if the stored one has moved on, BadRevisionException.
        /// </summary>
        public void ReviseDocument(object newObject, IDictionary<string, object> extraFields)
        {
            var fields = CouchConnection.ToFields(newObject, extraFields);
            var body = new Dictionary<string, object>(fields);
            body["_id"] = Id;
            body["_rev"] = Revision;
            var result = (Dictionary<string, object>) CouchConnection.Send("PUT", _database.DocumentUrl(Id), body);
            Revision = (string) result["rev"];
            Fields = fields;
        }

        public IDocument Clone()
        {
            return new CouchDocument(_database, Id, Revision, new Dictionary<string, object>(Fields));
        }

        public void Delete()
        {
            CouchConnection.Send("DELETE", _database.DocumentUrl(Id) + "?rev=" + CouchConnection.Escape(Revision), null);
        }

        /// <summary>
        /// The fields fill the object's properties; id and revision, and the document itself, are
        /// handed to objects that take them.
        /// </summary>
        public T DeserializeToObject<T>() where T : class, new()
        {
            // Only the fields named as T's properties fill them; the others (attributes) would be
            // matched to properties regardless of case.
            var properties = new HashSet<string>(typeof(T).GetProperties().Select(p => p.Name));
            var result = CouchConnection.Serializer.ConvertToType<T>(Fields.Where(f => properties.Contains(f.Key)).ToDictionary(f => f.Key, f => f.Value));
            var idAndRevision = result as IIdAndRevisionGetterAndSetter;
            if (idAndRevision != null)
            {
                idAndRevision.SetIdFromDocumentCreation(Id, Revision);
            }
            var documentSaver = result as ISaveDocumentDuringObjectCreation;
            if (documentSaver != null)
            {
                documentSaver.SaveDocument(this);
            }
            return result;
        }
    }
}
