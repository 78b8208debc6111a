using System;
using Autodesk.Social.Core;
using System.Runtime.Serialization;

namespace Autodesk.Social.Core.InversionOfControl
{
    /// <summary>
    /// Thrown when a problem is encountered in the inversion of control container.
    /// </summary>
    [Serializable]
    public class InversionOfControlException : CoreException
    {
        public InversionOfControlException()
        {
        }

        public InversionOfControlException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// CoreException.WrapException looks for this (message, inner) constructor when rewrapping
        /// as the same type.
        /// </summary>
        public InversionOfControlException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected InversionOfControlException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
