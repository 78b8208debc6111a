using System;
using System.ServiceModel;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
    /// <summary>
    /// Indicates whether a transient fault is infra level one (WCF).
    /// </summary>
    public class TransientServiceErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        #region ITransientErrorDetectionStrategy
        /// <summary>
        /// Determines whether the specified exception represents a Transient failure.
        /// </summary>
        /// <param name="ex">The exception to be checked.</param><returns>true if the specified exception is considered as transient; otherwise, false.</returns>
        public bool IsTransient(Exception ex)
        {
            // FaultException derives from CommunicationException, so it has to be excluded
            // explicitly. A fault sent back by the service is an application reply and is not
            // retried, while other communication errors such as timeouts or dropped channels are.
            // A null exception yields false.
            if (ex as CommunicationException != null && ex as FaultException == null)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
