/*
 * Encrypts a stream into another stream and decrypts a stream back, keyed by password and salt.
 */
using System.IO;

namespace Autodesk.Social.Services.Files.Internals
{
    // Internal since crypto details shouldn't be exposed.
    internal partial interface IStreamEncryptor
    {
        /// <summary>
        /// Writes into outputStream rather than returning a stream; maxInputStreamSize bounds the
        /// input that is accepted.
        /// </summary>
        void EncryptStream(Stream inputStream, Stream outputStream, string password, string salt, long maxInputStreamSize);
        /// <summary>
        /// Takes a CryptoStreamFactory so the crypto stream construction can be replaced.
        /// </summary>
        Stream DecryptStream(Stream inputStream, string password, string salt, CryptoStreamFactory factory);
    }
}
