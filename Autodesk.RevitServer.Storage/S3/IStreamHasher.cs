using System.IO;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Provides capabilities for computing hashes on streams.
    /// </summary>
    public interface IStreamHasher
    {
        /// <summary>
        /// Gets the name of the S3 header to use for sending stream hashes in upload requests.
        /// Return null to use the default http header, 'Content-MD5'.
        /// </summary>
        string HeaderName { get; }

        /// <summary>
        /// Creates a hash of the given stream using the default stream hashing algorithm for the current platform.
        /// This allows a hashing library to use the default rather than forcing a particular value.
        /// </summary>
        /// <param name="data">The stream to hash.</param>
        /// <returns>A string hash representation.</returns>
        string HashDefault(Stream data);

        /// <summary>
        /// Hashes the given stream using the given hashing algorithm.
        /// </summary>
        /// <param name="data">The data to hash.</param>
        /// <param name="hashingAlgorithm">The algorithm to use.</param>
        /// <returns>A string hash representation.</returns>
        string Hash(Stream data, S3HashingAlgorithm hashingAlgorithm);
    }
}
