using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Transfer;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Creates S3 client instances.
    /// </summary>
    public interface IS3ClientFactory
    {
        /// <summary>
        /// Creates an S3 client for the given request.
        /// </summary>
        /// <param name="request">The current storage request.</param>
        /// <returns>A new amazon client instance.</returns>
        IAmazonS3 CreateS3Client(IRequest request);

        /// <summary>
        /// Creates an S3 client with the given credentials and configuration.
        /// </summary>
        /// <param name="credentials">The AWS credentials to apply to the storage request.</param>
        /// <param name="s3Config">The AWS S3 configuration to setup the client.</param>
        /// <returns>A new amazon client instance.</returns>
        IAmazonS3 CreateS3Client(AWSCredentials credentials, AmazonS3Config s3Config);

        /// <summary>
        /// Creates an S3 client with the given credentials and region.
        /// </summary>
        /// <param name="credentials">The AWS credentials to apply to the storage request.</param>
        /// <param name="regionEndpoint">The AWS S3 region endpoint to use for the client.</param>
        /// <returns>A new amazon client instance.</returns>
        IAmazonS3 CreateS3Client(AWSCredentials credentials, RegionEndpoint regionEndpoint);

        /// <summary>
        /// Create the S3 Transfer Utility for the given S3 client.
        /// </summary>
        /// <param name="s3Client">The S3 Client.</param>
        /// <param name="transferUtilityConfig">The S3 Transfer Utility config.</param>
        /// <returns>The S3 Transfer Utility.</returns>
        ITransferUtility CreateTransferUtility(IAmazonS3 s3Client, TransferUtilityConfig transferUtilityConfig);

        /// <summary>
        /// Get a default exponential based retry configuration.
        /// </summary>
        /// <returns>A new retry options instance.</returns>
        RetryOptions GetDefaultExponentialRetryOptions();
    }
}
