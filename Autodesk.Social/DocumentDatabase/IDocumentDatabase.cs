/*
 * Contract for one named database on a server, exposing its documents and the ways to add new
 * ones.
 */
using System.Collections.Generic;

namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDocumentDatabase
    {
        string Name { get; }
        string Server { get; }
        IEnumerable<IDocument> Documents { get; }

        DocumentCreationInfo CreateDocument(IDictionary<string, object> fields);

        /// <summary>
        /// Stores the object's data together with the extra fields; the store picks the id.
        /// </summary>
        DocumentCreationInfo CreateDocument(object objectToAdd, Dictionary<string, object> additionalFields);

        /// <summary>
        /// Same as the overload above, except the caller supplies the id.
        /// </summary>
        DocumentCreationInfo CreateDocumentWithId(string id, object objectToAdd, Dictionary<string, object> additionalFields);

        /// <summary>
        /// Returns one creation result per added item.
        /// </summary>
        IEnumerable<DocumentCreationInfo> AddDocumentsInBulk(IEnumerable<BulkAddInfo> objectsToAdd);
    }
}
