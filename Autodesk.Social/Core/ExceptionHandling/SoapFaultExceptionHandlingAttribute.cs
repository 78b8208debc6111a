/*
 * Attribute that turns an exception escaping an intercepted call into a WCF FaultException of a
 * chosen fault type. Each conversion rebuilds the fault settings from all such attributes on the
 * target type and method, then picks the fault mapped to the exception's exact runtime type, else
 * DefaultFault, else falls back to CoreException.WrapException.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using Castle.DynamicProxy;

namespace Autodesk.Social.Core.ExceptionHandling
{
    /// <summary>
    /// Exception handler that converts exceptions to faults.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class SoapFaultExceptionHandlingAttribute : AOPExceptionHandlingAttribute
    {
        private Type _exception;
        public Type DefaultFault { get; set; }
        public Type Exception 
        { 
            get { return _exception; }
            set
            {
                // Throws InvalidOperationException unless the type derives from Exception;
                // System.Exception itself is rejected too, since IsSubclassOf excludes the type
                // itself.
                ValidateExceptionType(value, "Exception type ({0}) specified for OriginalException of SoapFaultExceptionHandlingAttribute must inherit from System.Exception");
                _exception = value;
            }
        }
        public Type Fault {get; set; }

        public override Exception ConvertException(IInvocation invocation, Exception originalException)
        {
            Type exceptionType = originalException.GetType();
            // Null tells ExceptionInterceptor to rethrow the original unchanged.
            if (exceptionType.FullName.IndexOf("Rhino.Mocks") >= 0)
            {
                // rhino mocks need to be able to construct exceptions to report failures to us
                // if we convert them, then BOOM
                return null;
            }

            var exceptionInfo = new SOAPFaultExceptionInfo(invocation);

            exceptionInfo.Initialize();

            // Matching is by exact type: a subclass of a mapped exception is not found here and
            // goes to the default fault.
            if (exceptionInfo.ConvertedExceptions.Contains(exceptionType))
            {
                Exception exception = _ConvertException(originalException, exceptionInfo.ExceptionToFaultConversions[exceptionType]);
                if (exception != null)
                {
                    return exception;
                }
            }
            
            // With no DefaultFault configured this yields null, so the exception is only rewrapped
            // as its own type.
            Exception newException = _ConvertException(originalException, exceptionInfo.DefaultFault);
            if (newException == null)
            {
                return CoreException.WrapException(originalException);
            }
            return newException;
        }

        private static Exception _ConvertException(Exception exception, Type faultType)
        {
            if (faultType == null)
            {
                return null;
            }

            // The fault detail is null when the fault type has no public parameterless
            // constructor; the FaultException is still built around it.
            object fault = _ConstructFault(faultType);

            return _ConstructFaultException(faultType, exception, fault);
        }

        private static Exception _ConstructFaultException(Type faultType, Exception exception, object fault)
        {
            Type faultedType = typeof(FaultException<>).MakeGenericType(faultType);
            ConstructorInfo constructor = faultedType.GetConstructor(new[] { faultType, typeof(FaultReason) });
            // The original message becomes the fault reason; the original exception itself is not
            // attached.
            var faultReason = new FaultReason(exception.Message);
            return (Exception)constructor.Invoke(new object[] { fault, faultReason });
        }

        private static object _ConstructFault(Type faultType)
        {
            ConstructorInfo constructor = faultType.GetConstructor(new Type[] { });
            if (constructor == null)
            {
                return null;
            }
            return constructor.Invoke(new object[] { });
        }
    }
}
