using System;
using System.Runtime.Serialization;

namespace Autodesk.Social.DocumentDatabase
{
    /// <summary>
    /// Signals an error to the application cache when it wants to execute
    /// a command and Couch responds with an error code for ResourceNotFound
    /// </summary>
    [Serializable]
    public class ResourceNotFoundException : DocumentDatabaseException
    {
        public ResourceNotFoundException()
        {
        }

        public ResourceNotFoundException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// CoreException.WrapException needs this (message, inner) constructor to rewrap the
        /// exception as the same type.
        /// </summary>
        public ResourceNotFoundException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected ResourceNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
