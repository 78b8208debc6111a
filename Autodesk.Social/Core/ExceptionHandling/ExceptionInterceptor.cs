/*
 * Castle interceptor that lets the proxied call run and, when it throws, asks an
 * exception-handling attribute on the target to supply a replacement exception; without a
 * replacement the original is rethrown as is, keeping its stack trace.
 */
using System;
using Castle.DynamicProxy;
using System.Linq;

namespace Autodesk.Social.Core.ExceptionHandling
{
    public class ExceptionInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();
            }
            catch (Exception originalException)
            {
                Exception newException
                    = _ConvertExceptionBasedOnTargetsAOPExceptionAttributes(invocation, originalException);
                if (newException != null)
                {
                    throw newException;
                }
                throw;
            }
        }

        private static Exception _ConvertExceptionBasedOnTargetsAOPExceptionAttributes(
            IInvocation invocation, 
            Exception originalException)
        {
            // Type-level Attributes
            var userTypeLevel = (AOPExceptionHandlingAttribute[])invocation.TargetType.GetCustomAttributes(typeof(AOPExceptionHandlingAttribute), false);
            // Only the first attribute is consulted, and a type-level attribute takes precedence:
            // once one is present, attributes on the method are never looked at, even if the
            // type's attribute returns null.
            if (userTypeLevel != null && userTypeLevel.Count() > 0)
            {
                return userTypeLevel[0].ConvertException(invocation, originalException);
            }

            // Method-level Attributes
            var userMethodLevel = (AOPExceptionHandlingAttribute[])invocation.MethodInvocationTarget.GetCustomAttributes(typeof(AOPExceptionHandlingAttribute), false);
            if (userMethodLevel != null && userMethodLevel.Count() > 0)
            {
                return userMethodLevel[0].ConvertException(invocation, originalException);
            }
            // Null means no attribute applies.
            return null;
        }
    }
}
