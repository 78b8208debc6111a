/*
 * Treats an exception as transient, and so worth retrying, when the default exponential policy's
 * strategy says so or when it is any AmazonS3Exception.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using Amazon.S3;


namespace Autodesk.RevitServer.Storage.S3
{
    public class S3MD5ErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex)
        {
            var result = RetryPolicy.DefaultExponential.ErrorDetectionStrategy.IsTransient(ex);

            if (!result)
            {
                result = ex is AmazonS3Exception;
            }

            return result;
        }
    }
}
