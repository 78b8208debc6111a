namespace Autodesk.Dorvanex
{
    using System;

    /// <summary>
    /// Convenience class for instantiating exceptions.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        /// Yields an argument exception instance.
        /// </summary>
        /// <param name="paramName">Name of the faulting parameter.</param>
        /// <returns>Instance of <see cref="ArgumentException"/>.</returns>
        public static Exception Argument(string paramName)
        {
            // The single-argument ArgumentException constructor takes a message, so paramName ends
            // up as the message, not as ParamName.
            return new ArgumentException(paramName);
        }

        /// <summary>
        /// Yields an argument null exception instance.
        /// </summary>
        /// <param name="paramName">Name of the faulting parameter.</param>
        /// <returns>Instance of <see cref="ArgumentNullException"/>.</returns>
        public static Exception ArgumentNull(string paramName)
        {
            // These helpers return the exception without throwing it; callers must throw it
            // themselves.
            return new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Yields an argument out of range exception instance.
        /// </summary>
        /// <param name="paramName">Name of the faulting parameter.</param>
        /// <returns>Instance of <see cref="ArgumentOutOfRangeException"/>.</returns>
        public static Exception ArgumentOutOfRange(string paramName)
        {
            return new ArgumentOutOfRangeException(paramName);
        }

        /// <summary>
        /// Yields an invalid operation exception instance.
        /// </summary>
        /// <param name="message">The message for the faulting operation.</param>
        /// <returns>Instance of <see cref="InvalidOperationException"/>.</returns>
        public static Exception InvalidOperation(string message)
        {
            return new InvalidOperationException(message);
        }

        /// <summary>
        /// Yields a file not found exception instance.
        /// </summary>
        /// <param name="fileName">The missing file name.</param>
        /// <returns>Instance of <see cref="System.IO.FileNotFoundException"/>.</returns>
        public static Exception FileNotFound(string fileName)
        {
            // The message is fixed and the file name is carried in the exception's FileName
            // property.
            return new System.IO.FileNotFoundException("File missing.", fileName);
        }
    }
}
