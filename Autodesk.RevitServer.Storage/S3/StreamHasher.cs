using System.IO;
using System.Security.Cryptography;

namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// This class hashes objects as need in the S3DataSource.
    /// </summary>
    public class StreamHasher : IStreamHasher
    {
        /// <summary>
        /// Set once in the constructor. It decides both HeaderName and what HashDefault computes.
        /// </summary>
        private readonly S3HashingAlgorithm _hashingAlgorithm;

        /// <summary>
        /// Constructor
        /// </summary>
        public StreamHasher(S3HashingAlgorithm defaultHashingAlgorithm)
        {
            this._hashingAlgorithm = defaultHashingAlgorithm;
        }

        /// <summary>
        /// Provides the header name to check the hash. Doesn't take into account the actual S3Object and
        /// so should not be used. Exists only for testing purposes.
        /// </summary>
        public static string SHA256HeaderName => "x-amz-meta-sha256";

        /// <summary>
        /// Provides the header name to check the hash. Doesn't take into account the actual S3Object and
        /// so should not be used. Exists only for testing purposes.
        /// </summary>
        public static string MD5HeaderName => "x-amz-meta-md5";

        /// <summary>
        /// Provides the header name to check the hash. Uses the algorithm this StreamHasher was
        /// initialized with.
        /// </summary>
        public string HeaderName
        {
            get
            {
                // Any value other than MD5 maps to the SHA-256 header. This includes None, even
                // though Hash returns an empty string for None.
                switch (_hashingAlgorithm)
                {
                    default:
                        return StreamHasher.SHA256HeaderName;
                    case S3HashingAlgorithm.MD5:
                        return StreamHasher.MD5HeaderName;
                }
            }
        }

        /// <summary>
        /// Hashes using whatever algorithm this StreamHasher was initialized with.
        /// </summary>
        public string HashDefault(Stream data)
        {
            return Hash(data, this._hashingAlgorithm);
        }

        /// <summary>
        /// Calculates the hash of a stream using the supplied algorithm.
        /// </summary>
        public string Hash(Stream data, S3HashingAlgorithm hashingAlgorithm)
        {
            // The default branch uses SHA-256 for every value other than None and MD5. A new enum
            // member therefore hashes with SHA-256 unless it gets its own case.
            switch (hashingAlgorithm)
            {
                case S3HashingAlgorithm.None:
                    // None reads nothing from the stream and returns an empty string.
                    return string.Empty;
                default:
                    using (var algorithm = SHA256.Create())
                    {
                        // ComputeHash reads from the stream's current position to its end. Callers
                        // must rewind the stream first to hash all of it, and rewind it again
                        // before reusing it. A SHA-256 hash is 32 bytes, which gives a
                        // 44-character Base64 string.
                        return System.Convert.ToBase64String(algorithm.ComputeHash(data));
                    }
                case S3HashingAlgorithm.MD5:
                    using (var algorithm = MD5.Create())
                    {
                        // An MD5 hash is 16 bytes, which gives a 24-character Base64 string.
                        return System.Convert.ToBase64String(algorithm.ComputeHash(data));
                    }
            }
        }
    }
}
