/*
 * Builds an AmazonS3Config in steps. Each builder creates one config object, each setter changes
 * it and returns the builder so calls can be chained, and Build returns that same object. Call
 * SetFipsEndpoint before SetRegionEndpoint, because the region setter removes the "fips-" prefix
 * only when UseFIPSEndpoint is already true.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using System;

namespace Autodesk.RevitServer.Storage.S3
{
    public class AmazonS3ConfigBuilder
    {
        private readonly AmazonS3Config _config;

        public AmazonS3ConfigBuilder()
        {
            _config = new AmazonS3Config();
        }

        #region Public Methods

        public AmazonS3ConfigBuilder SetFipsEndpoint(IRequest request)
        {
            if (request?.Metadata == null)
            {
                return this;
            }

            // FIPS is switched on only when the "UseFipsEndpoint" tag is present, parses as a bool
            // and is true. For example, "False" or "yes" leave the setting as it was.
            if (MetadataTags.TryGetValue<string>(request, "UseFipsEndpoint", out string useFipsEndpointAsString)
                && bool.TryParse(useFipsEndpointAsString, out bool useFipsEndpointAsBool)
                && useFipsEndpointAsBool)
            {
                _config.UseFIPSEndpoint = true;
            }

            return this;
        }

        /// <summary>
        /// Sets the region endpoint based on systemName, and erases the fips- prefix if UseFIPSEndpoint is true
        /// </summary>
        /// <param name="systemName">systemName</param>
        /// <returns>the current AmazonS3ConfigBuilder</returns>
        public AmazonS3ConfigBuilder SetRegionEndpoint(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
            {
                throw new ArgumentNullException(nameof(systemName), "Request is null or empty");
            }

            if (_config.UseFIPSEndpoint && systemName.Contains("fips-"))
            {
                // For example, "fips-us-east-1" becomes "us-east-1" when FIPS is on.
                systemName = systemName.Replace("fips-", "");
            }

            var regionEndpoint = RegionEndpoint.GetBySystemName(systemName);
            _config.RegionEndpoint = regionEndpoint;
            return this;
        }

        public AmazonS3Config Build()
        {
            return _config;
        }

        #endregion
    }
}
