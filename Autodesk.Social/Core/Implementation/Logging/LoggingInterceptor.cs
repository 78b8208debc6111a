/*
 * Castle interceptor that writes a start entry with the called type, method and formatted
 * arguments, runs the call, logs and rewraps any exception, and writes an end entry in every case.
 * The logger comes from _GetLogger, which returns the NullLogger instance for every type, so
 * nothing is written.
 */
using System;
using Autodesk.Social.Core.Implementation.Logging;
using Castle.Core.Logging;
using Castle.DynamicProxy;

namespace Autodesk.Social.Core.Implementation.Logging
{
    internal class LoggingInterceptor : IInterceptor
    {
        private readonly IArgumentFormatter _argumentFormatter;

        public LoggingInterceptor(IArgumentFormatter argumentFormatter)
        {
            _argumentFormatter = argumentFormatter;
        }

        public void Intercept(IInvocation invocation)
        {
            ILogger logger = _GetLogger(invocation.TargetType);

            string className = invocation.TargetType.FullName + "." + invocation.Method.Name;

            string argumentOutput = _argumentFormatter.GetArgumentLogOutput(invocation.Arguments);

            logger.InfoFormat("BlockStart: {0} Arguments=[{1}]", className, argumentOutput);

            try
            {
                invocation.Proceed();
            }
            catch (Exception exception)
            {
                logger.Error("BlockError: " + exception);
                // Always throws, either a rebuilt exception of the same type with the original as
                // inner exception or the original object.
                CoreException.WrapAndRethrowException(exception);
            }
            finally
            {
                // The finally block also runs after a failure; the return value and its type are
                // logged only at debug level.
                if (invocation.ReturnValue != null)
                {
                    if (logger.IsDebugEnabled)
                    {
                        OutputData outData = _argumentFormatter.GetOutputDataForObject(invocation.ReturnValue);
                        logger.DebugFormat("BlockEnd: {0} ReturnType={1} ReturnValue={2}", className, outData.OutputType, outData.OutputValue);
                    }
                    else
                    {
                        logger.Info("BlockEnd: " + className);
                    }
                }
                else
                {
                    logger.Info("BlockEnd: " + className);
                }
            }
        }

        private ILogger _GetLogger(Type type)
        {
            return NullLogger.Instance;
        }
    }
}
