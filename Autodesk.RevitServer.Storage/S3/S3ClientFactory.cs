namespace Autodesk.RevitServer.Storage.S3
{
    using System;
    using Amazon;
    using Amazon.Runtime;
    using Amazon.S3;
    using Amazon.S3.Transfer;
    using Autodesk.RevitServer.Storage.Configuration;

    /// <summary>
    /// The factory for <see cref="AmazonS3Client"/>.
    /// </summary>
    public class S3ClientFactory : IS3ClientFactory
    {
        private AWSCredentials _credentials;

        /// <summary>Creates S3 Client using the configured endpoint eg: eu-west-2</summary>
        /// <param name="request">Provides access to client configuration</param>
        /// <returns>An instance of a S3 client for the given endpoint</returns>
        public IAmazonS3 CreateS3Client(IRequest request)
        {
            //Contract: If the metadata used to create a client is not present, we will return a client using the credentials and the region from configuration.
            if (!MetadataTags.TryGetValue(request, "TemporaryCredentials", out AWSCredentials awsCredentials))
            {
                // Per-request temporary credentials win; otherwise the configured credentials are
                // used, built once per factory instance.
                awsCredentials = GetCredentialsFromConfig();
            }

            if (!MetadataTags.TryGetValue(request, "Region", out string region))
            {
                // A per-request region overrides the configured one; if neither is present
                // SetRegionEndpoint throws on the null or empty name.
                region = StorageConfiguration.Section.S3.Region.SystemName;
            }

            var awsS3ConfigBuilder = new AmazonS3ConfigBuilder();
            // FIPS must be set before the region so that SetRegionEndpoint can see UseFIPSEndpoint
            // when stripping the "fips-" prefix.
            var awsS3Config = awsS3ConfigBuilder
                                .SetFipsEndpoint(request)
                                .SetRegionEndpoint(region)
                                .Build();
            string serviceUrl = StorageConfiguration.Section.S3.Region.ServiceUrl;
            if (!string.IsNullOrEmpty(serviceUrl))
            {
                awsS3Config.ServiceURL = serviceUrl;
                awsS3Config.ForcePathStyle = true;
            }
            return CreateS3Client(awsCredentials, awsS3Config);
        }

        /// <summary>Creates an S3 Client using the given credentials and regionEndpoint</summary>
        /// <param name="credentials">AWSCredentials used to access the S3 Client</param>
        /// <param name="regionEndpoint">An endpoint for the region used to set the S3 client requests</param>
        /// <returns>An IAmazonS3 client configured from parameters</returns>
        public IAmazonS3 CreateS3Client(AWSCredentials credentials, RegionEndpoint regionEndpoint)
        {
            return new AmazonS3Client(credentials, regionEndpoint);
        }

        public IAmazonS3 CreateS3Client(AWSCredentials credentials, AmazonS3Config s3Config)
        {
            return new AmazonS3Client(credentials, s3Config);
        }

        /// <summary>
        /// Creates the S3 transfer utility.
        /// </summary>
        /// <param name="s3Client">The S3 client.</param>
        /// <param name="transferUtilityConfig">The transfer utility configuration.</param>
        /// <returns>A transfer utility for the S3 client</returns>
        public ITransferUtility CreateTransferUtility(IAmazonS3 s3Client, TransferUtilityConfig transferUtilityConfig)
        {
            return new TransferUtility(s3Client, transferUtilityConfig);
        }

        /// <inheritdoc/>
        public RetryOptions GetDefaultExponentialRetryOptions()
        {
            return RetryOptions.DefaultExponential;
        }

        /// <summary>
        /// Caches the first credentials built. Because the factory is a singleton, later
        /// configuration changes are not picked up until restart.
        /// </summary>
        private AWSCredentials GetCredentialsFromConfig()
        {
            if (_credentials != null)
            {
                return _credentials;
            }

            var awsSection = StorageConfiguration.Section.S3;
            // Basic uses the configured key pair. InstanceProfile gets credentials from the host's
            // instance role. Any other type throws on every call, because nothing is cached.
            switch (awsSection.Credentials.CredentialsType)
            {
                case S3CredentialType.Basic:
                    _credentials = new BasicAWSCredentials(awsSection.Credentials.AccessKey, awsSection.Credentials.SecretKey);
                    break;
                case S3CredentialType.InstanceProfile:
                    _credentials = new InstanceProfileAWSCredentials();
                    break;
                default:
                    throw new InvalidOperationException("Invalid Credentials");
            }

            return _credentials;
        }
    }
}
