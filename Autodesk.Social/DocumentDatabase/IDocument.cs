/*
 * Contract for one stored document: its id, revision and named fields, plus revising, cloning,
 * deleting and mapping it back to an object.
 */
using System.Collections.Generic;

namespace Autodesk.Social.DocumentDatabase
{
    public partial interface IDocument
    {
        string Id { get; }
        string Revision { get; }
        Dictionary<string, object> Fields { get; }

        void ReviseDocument(object newObject, IDictionary<string, object> extraFields);
        IDocument Clone();
        void Delete();

        /// <summary>
        /// The class and new() constraints mean the target type needs a public parameterless
        /// constructor.
        /// </summary>
        T DeserializeToObject<T>() where T : class, new();
    }
}
