/*
 * Decides which exceptions a retry policy treats as transient: anything the library's default
 * exponential policy considers transient, plus every AmazonS3Exception whatever its status.
 */
using System;
using Amazon.S3;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Detects if the Exception is retryable
    /// </summary>
    public class S3HashErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex)
        {
            return RetryPolicy.DefaultExponential.ErrorDetectionStrategy.IsTransient(ex) || ex is AmazonS3Exception;
        }
    }
}
