namespace Autodesk.RevitServer.Storage.S3
{
    /// <summary>
    /// Cryptographic algorithm to use to hash object data.
    /// </summary>
    public enum S3HashingAlgorithm
    {
        /// <summary>
        /// Do not hash the data.
        /// </summary>
        None,

        /// <summary>
        /// MD5 hashing.
        /// </summary>
        MD5,

        /// <summary>
        /// SHA256 hashing.
        /// </summary>
        SHA256
    }
}
