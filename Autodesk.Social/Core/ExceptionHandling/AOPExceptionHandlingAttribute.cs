using System;
using Castle.DynamicProxy;
using System.Reflection;
using System.Globalization;

namespace Autodesk.Social.Core.ExceptionHandling
{
    /// <summary>
    /// Base for attributes that tell the exception interceptor what to turn an exception from an
    /// intercepted call into.
    /// </summary>
    public abstract class AOPExceptionHandlingAttribute : Attribute
    {
        public abstract Exception ConvertException(IInvocation invocation, Exception originalException);
        /// <summary>
        /// Throws InvalidOperationException when type does not derive from Exception; errorString
        /// is a format string whose {0} receives the type.
        /// </summary>
        internal static void ValidateExceptionType(Type type, string errorString)
        {
            if (!type.IsSubclassOf(typeof(Exception)))
            {
                string msg = string.Format(CultureInfo.InvariantCulture, errorString, type); 
                throw new InvalidOperationException(msg);
            }
        }
        /// <summary>
        /// Tries constructors in this order: (message, inner), then (message), then parameterless.
        /// Without a type it falls back to CoreException.WrapException.
        /// </summary>
        protected static Exception ConvertException(Exception originalException, Type newExceptionType)
        {
            if (newExceptionType == null)
            {
                return CoreException.WrapException(originalException);
            }
            ConstructorInfo constructorInfo = newExceptionType.GetConstructor(
                new Type[] { typeof(string), typeof(Exception) });
            // if the exception has a constructor that takes (message, innerException), then use that
            if (constructorInfo != null)
            {
                return (Exception)constructorInfo.Invoke(new object[] { originalException.Message, originalException });
            }


            constructorInfo = newExceptionType.GetConstructor(new Type[] { typeof(string) });
            // otherwise, if the exception type has a constructor that takes a message, use that
            if (constructorInfo != null)
            {
                return (Exception)constructorInfo.Invoke(new object[] { originalException.Message });
            }


            constructorInfo = newExceptionType.GetConstructor(new Type[] { });
            // otherwise, if the exception type has a constructor that takes no params, use that
            if (constructorInfo != null)
            {
                return (Exception)constructorInfo.Invoke(new object[] { });
            }

            // Reached only when the type has none of the three constructor shapes.
            throw new CoreException("Could not find constructor to call for exceptionType: " + newExceptionType);
        }
    }
}
