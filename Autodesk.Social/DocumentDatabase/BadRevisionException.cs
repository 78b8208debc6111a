/*
 * Database exception that can carry a document id and revision, kept across serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Autodesk.Social.DocumentDatabase
{
    /// <summary>
    /// Signals an error to the application cache when it wants to execute
    /// a command and Couch responds with an error code for BadRevision
    /// </summary>
    [Serializable]
    public class BadRevisionException : DocumentDatabaseException
    {
        public BadRevisionException()
        {
        }

        public BadRevisionException(string msg)
            : base(msg)
        {
        }

        public BadRevisionException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected BadRevisionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keys read here must match those written in GetObjectData; a stream lacking them
            // makes GetValue throw SerializationException.
            DocumentId = (string) info.GetValue("DocumentId", typeof (string));
            Revision = (string) info.GetValue("Revision", typeof (string));
        }

        /// <summary>
        /// Neither property is set by any constructor; callers assign them after creating the
        /// exception.
        /// </summary>
        public string DocumentId { get; set; }
        public string Revision { get; set; }

        #region ISerializable Members

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first so the message and inner exception survive along with
            // the two added values.
            base.GetObjectData(info, context);
            info.AddValue("DocumentId", DocumentId);
            info.AddValue("Revision", Revision);
        }

        #endregion
    }
}
