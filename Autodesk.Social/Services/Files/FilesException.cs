/*
 * Defines the files service exception hierarchy: FilesException derives from CoreException, and
 * each of the five specific exceptions derives from FilesException, so catching FilesException or
 * CoreException also catches them. Every type offers the same four constructors: empty, message,
 * message plus inner exception, and the protected serialization one.
 */
using System;
using System.Runtime.Serialization;
using Autodesk.Social.Core;

namespace Autodesk.Social.Services.Files
{
    /// <summary>
    /// Serializable plus the protected SerializationInfo constructor let the exception be
    /// serialized and rebuilt, for example across an application-domain boundary; each subclass
    /// repeats both.
    /// </summary>
    [Serializable]
    public class FilesException : CoreException
    {
        public FilesException() { }

        public FilesException(string msg) : base(msg) { }

        public FilesException(string msg, Exception inner) : base(msg, inner) {}

        /// <summary>
        /// Chains to CoreException's serialization constructor so base state such as the message is
        /// restored.
        /// </summary>
        protected FilesException(SerializationInfo info,
            StreamingContext context) : base(info, context) {}
    }

    /// <summary>
    /// Carries no data beyond the message and inner exception; only the type tells these exceptions
    /// apart, so handlers catch them by type.
    /// </summary>
    [Serializable]
    public class UploadInProgressException : FilesException
    {
        public UploadInProgressException() { }

        public UploadInProgressException(string msg) : base(msg) { }

        public UploadInProgressException(string msg, Exception inner) : base(msg, inner) {}

        protected UploadInProgressException(SerializationInfo info,
          StreamingContext context) : base(info, context) {}
    }

    [Serializable]
    public class NotFoundException : FilesException
    {
        public NotFoundException() { }

        public NotFoundException(string msg) : base(msg) { }

        public NotFoundException(string msg, Exception inner) : base(msg, inner) {}

        protected NotFoundException(SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CorruptFileException : FilesException
    {
        public CorruptFileException() { }

        public CorruptFileException(string msg) : base(msg) { }

        public CorruptFileException(string msg, Exception inner) : base(msg, inner) { }

        protected CorruptFileException(SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileNotYetAvailableException : FilesException
    {
        public FileNotYetAvailableException() { }

        public FileNotYetAvailableException(string msg) : base(msg) { }

        public FileNotYetAvailableException(string msg, Exception inner) : base(msg, inner) { }

        protected FileNotYetAvailableException(SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileTooLargeException : FilesException
    {
        public FileTooLargeException() { }

        public FileTooLargeException(string msg) : base(msg) { }

        public FileTooLargeException(string msg, Exception inner) : base(msg, inner) { }

        protected FileTooLargeException(SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
