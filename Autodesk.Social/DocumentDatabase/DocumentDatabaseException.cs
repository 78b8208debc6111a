/*
 * Common base for the document database exceptions, derived from CoreException so they count as
 * core-layer errors; its four constructors only pass their arguments to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.Social.DocumentDatabase
{
    [Serializable]
    public class DocumentDatabaseException : Core.CoreException
    {
        public DocumentDatabaseException()
        {
        }

        public DocumentDatabaseException(string msg)
            : base(msg)
        {
        }

        public DocumentDatabaseException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected DocumentDatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
