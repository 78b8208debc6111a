/*
 * Exception type for the core layer, with helpers that rebuild an exception as a new instance of
 * its own runtime type whose inner exception is the original, then copy its public property values
 * across by reflection.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Autodesk.Social.Core
{
    /// <summary>
    /// Marks an exception as belonging to the core layer
    /// </summary>
    [Serializable]
    public class CoreException : Exception
    {
        public CoreException()
        {
        }

        public CoreException(string msg)
            : base(msg)
        {
        }

        public CoreException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected CoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Always throws: either the rebuilt exception or, when its type has no (string, Exception)
        /// constructor, the same object that was passed in.
        /// </summary>
        public static void WrapAndRethrowException(Exception exception)
        {
            throw WrapException(exception);
        }

        public static Exception WrapException(Exception exception)
        {
            Type exceptionType = exception.GetType();

            ConstructorInfo constructorInfo = exceptionType.GetConstructor(
                new Type[] { typeof(string), typeof(Exception) });

            // if the exception has a constructor that takes (message, innerException), then use that
            if (constructorInfo == null)
            {
                // No suitable constructor, as with an exception type that only has a parameterless
                // one: the caller gets the original back unchanged.
                return exception;
            }

            Exception newException = (Exception)constructorInfo.Invoke(new object[] { exception.Message, exception });
            _CopyExceptionProperties(exception, newException);
            return newException;
        }

        private static void _CopyExceptionProperties(Exception exception, Exception newException)
        {
            Type exceptionType = exception.GetType();
            PropertyInfo[] exceptionProperties = exceptionType.GetProperties();
            foreach (PropertyInfo propertyInfo in exceptionProperties)
            {
                try
                {
                    object property = propertyInfo.GetValue(exception, null);
                    // Get-only properties such as Message and InnerException throw here and are
                    // skipped, so the new message and inner exception stay as the constructor set
                    // them.
                    propertyInfo.SetValue(newException, property, null);
                }
                catch (Exception)
                {
                    // ignore, it just means we're not copying this property
                }
            }
        }
    }
}
