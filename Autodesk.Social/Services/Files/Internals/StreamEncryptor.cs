/*
 * Encrypts and decrypts streams with Rijndael, deriving the key and initial vector from a password
 * and salt through Rfc2898DeriveBytes. EncryptStream pushes the input through a writing
 * CryptoStream onto the output in 32768-byte chunks and enforces an optional size cap.
 * DecryptStream wraps the encrypted input in a reading CryptoStream, which a caller-supplied
 * factory may build instead. Both go through _GetKeyAndInitialVector, so data decrypts only with
 * the same password and salt that encrypted it.
 */
namespace Autodesk.Social.Services.Files.Internals
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;



    internal class StreamEncryptor : IStreamEncryptor
    {
        #region IStreamEncryptor Members

        /// <summary>
        /// Reads in content from the inputStream, encrypts it and writes it to the outputStream
        /// </summary>
        /// <param name="inputStream">Stream to read data from, will not be written to</param>
        /// <param name="outputStream">Stream to write encrypted data to</param>
        /// <param name="password">The password to use for encryption</param>
        /// <param name="salt">The salt used to generate keys and initial vectors</param>
        /// <param name="maxInputStreamSize">
        ///     If the input stream exceeds this size during copy this method will stop copying and throw 
        ///     an exception.  Pass in -1 to do no checking
        /// </param>
        public void EncryptStream(Stream inputStream, Stream outputStream, string password, string salt, long maxInputStreamSize)
        {
            byte[] key;
            byte[] iv;
            this._GetKeyAndInitialVector(password, salt, out key, out iv);

            CryptoStream stream = new CryptoStream(outputStream, this._cryptoProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write);

            long sizeCopied = 0;
            const int bufferSize = StreamEncryptor._bufferSize;
            int read;
            byte[] buf = new byte[bufferSize];
            do
            {
                read = inputStream.Read(buf, 0, bufferSize);
                sizeCopied += read;

                // Any cap of zero or below turns the check off, not only -1. The total is checked
                // after each read but before that chunk is written: with a cap of 40000, the first
                // read of 32768 bytes is written, the second read brings the total to 65536, and
                // the throw comes after the earlier chunk has already gone into the crypto stream.
                if(maxInputStreamSize > 0 && sizeCopied > maxInputStreamSize)
                {
                    throw new FileTooLargeException("Input stream has exceeded maximum allowed size of " + maxInputStreamSize);
                }

                stream.Write(buf, 0, read);
            } while (read > 0);

            // Writes the final padded block; without this call the last partial block would never
            // reach outputStream.
            stream.FlushFinalBlock();
        }

        /// <summary>
        /// Returns a stream for reading that will get the decrypted data from inputStream.
        /// Caller is responsible for closing the returned stream.
        /// </summary>
        /// <param name="inputStream">Stream to read encrypted data from</param>
        /// <param name="password">The password to use for decryption</param>
        /// <param name="salt">The salt used when generating the keys and initial vectors during encryption</param>
        /// <param name="factory">When not null, is used to create a stream for decryption</param>
        /// <returns>Returns the decrypted stream</returns>
        public Stream DecryptStream(Stream inputStream, string password, string salt, CryptoStreamFactory factory)
        {
            byte[] key;
            byte[] iv;
            this._GetKeyAndInitialVector(password, salt, out key, out iv);

            if (factory == null)
            {
                return new CryptoStream(inputStream, this._cryptoProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read);
            }
            else
            {
                // The factory receives the same input, decryptor and read mode that the default
                // branch uses.
                return factory(inputStream, this._cryptoProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read);
            }
        }

        #endregion
        #region Private Methods

        private const int _bufferSize = 32768;

        private readonly SymmetricAlgorithm _cryptoProvider = new RijndaelManaged();

        private void _GetKeyAndInitialVector(string password, string salt, out byte[] key, out byte[] iv)
        {
            // The salt is encoded as UTF-16, so decryption must be given the same salt text.
            byte[] saltBytes = Encoding.Unicode.GetBytes(salt);
            Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, saltBytes);

            //converting the max key and block sizes into byte size
            key = derive.GetBytes(this._cryptoProvider.LegalKeySizes[0].MaxSize/8);
            // Key and IV come from one derive object in sequence, so the IV is the bytes that
            // follow the key and the two calls must stay in this order. With Rijndael's largest
            // legal key of 256 bits and its 128-bit block, this yields a 32-byte key and a 16-byte
            // IV.
            iv = derive.GetBytes(this._cryptoProvider.BlockSize/8);
        }

        #endregion
    }
}
