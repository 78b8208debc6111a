/*
 * Database exception for when the database server cannot be reached; it adds no data of its own,
 * and its serialization constructor only passes through to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.Social.DocumentDatabase
{
    /// <summary>
    /// Signals an error to the application when Couch is not available.
    /// </summary>
    [Serializable]
    public class DatabaseServerNotAvailableException : DocumentDatabaseException
    {
        public DatabaseServerNotAvailableException()
        {
        }

        public DatabaseServerNotAvailableException(string msg)
            : base(msg)
        {
        }

        public DatabaseServerNotAvailableException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected DatabaseServerNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
