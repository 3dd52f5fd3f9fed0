/*
 * Encrypts strings and streams with any SymmetricAlgorithm chosen per call, and decrypts the
 * result back to a string or a stream. Text passes through one TEncoding instance. Every encrypt
 * call turns the given key bytes, or the built-in default, into a cipher key with GetKeyBytes. It
 * then makes a fresh IV and writes a 4-byte IV length, the IV itself, and then the ciphertext. The
 * decrypt methods use GetIv to read that header back and decrypt what follows, so both directions
 * must use the same TAlgorithm, key and TEncoding. A CryptographicException comes back as null or
 * an empty string, and other exceptions are rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Lanrotor.Common.Cryptography
{
    /// <summary>
    /// Generating encryption symetrically with default key and default stream salt for security reason. If you want to change, pass key through encryption/decryption function respectively.
    /// </summary>
    /// <typeparam name="TEncoding">Encoding standard</typeparam>
    public static class Symmetric<TEncoding>
        where TEncoding : Encoding, new()
    {
        #region Declarations

        private const int _ivOffset = 17;
        private const int _ivLength = 16;
        /// <summary>
        /// Hash name and iteration count passed to PasswordDeriveBytes in GetKeyBytes. Changing
        /// either one changes every derived key, and data encrypted earlier can then no longer be
        /// decrypted.
        /// </summary>
        private const string _hashAlgorithm = "SHA512";
        private const int _iterations = 2000;

        /// <summary>
        /// One shared instance per closed generic type. It is used by both the writers and the
        /// reader, so text round-trips only when the same TEncoding is used on each side.
        /// </summary>
        private static readonly Encoding _encoding = Activator.CreateInstance<TEncoding>();

        /// <summary>
        /// Fixed salt for key derivation. Because the salt never changes, the same key bytes always
        /// derive the same cipher key, and decryption relies on that.
        /// </summary>
        private static readonly byte[] _salt = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Used whenever a caller passes no key, in both the encrypt and decrypt methods.
        /// </summary>
        private static readonly byte[] _defaultKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        #endregion

        #region Encrypt

        #region Stream Based

        /// <summary>
        /// Encrypts a stream into bytes cipher text asynchronously.
        /// </summary>
        /// <typeparam name="TAlgorithm">Algorithm of encryption</typeparam>
        /// <param name="stream">Plain text</param>
        /// <param name="key">Encryption key</param>
        /// <returns>Cipher bytes</returns>
        public static async Task<byte[]> EncryptAsync<TAlgorithm>(Stream stream, byte[] key = null)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            try
            {
                // A new algorithm instance per call, so no key or IV state is shared between
                // calls.
                using (var algorithm = new TAlgorithm())
                using (var resultStream = new MemoryStream())
                {
                    if (key == null)
                        key = _defaultKey;

                    // The derived key is KeySize/8 bytes long. For example, a KeySize of 256 bits
                    // gives 32 bytes, which matches what the algorithm expects.
                    var keybytes = GetKeyBytes(key, algorithm.KeySize);
                    // A random IV per call makes repeated encryptions of the same input differ.
                    // Decryption recovers the IV from the header written below.
                    algorithm.GenerateIV();

                    using (var encryptor = algorithm.CreateEncryptor(keybytes, algorithm.IV))
                    using (var crypto = new CryptoStream(resultStream, encryptor, CryptoStreamMode.Write))
                    using (var cryptoStream = new StreamWriter(crypto, _encoding))
                    {
                        // The header goes straight into resultStream and skips the CryptoStream,
                        // so it stays readable. It must come before any plaintext reaches crypto,
                        // otherwise ciphertext would come before the header.
                        await WriteVectorAsync(resultStream, algorithm.IV);
                        // Copies the source from its current position to its end.
                        await stream.CopyToAsync(crypto);
                        // Pads and writes the last block. Without this, ToArray would miss the
                        // final block.
                        crypto.FlushFinalBlock();

                        return resultStream.ToArray();
                    }
                }
            }
            catch (CryptographicException)
            {
                // Callers get null rather than an exception on a cryptographic failure.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Text Based

        /// <summary>
        ///     Encrypt a message into bytes cipher text asynchronously.
        /// </summary>
        /// <param name="message">Plain text</param>
        /// <param name="key">Encryption key</param>
        /// <typeparam name="TAlgorithm">Algorithm of encryption</typeparam>
        /// <returns>Cipher</returns>
        public static async Task<byte[]> EncryptAsync<TAlgorithm>(string message, byte[] key = null)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            try
            {
                using (var algorithm = new TAlgorithm())
                using (var resultStream = new MemoryStream())
                {
                    if (key == null)
                        key = _defaultKey;

                    var keybytes = GetKeyBytes(key, algorithm.KeySize);
                    algorithm.GenerateIV();

                    using (var encryptor = algorithm.CreateEncryptor(keybytes, algorithm.IV))
                    using (var crypto = new CryptoStream(resultStream, encryptor, CryptoStreamMode.Write))
                    using (var cryptoStream = new StreamWriter(crypto, _encoding))
                    {
                        // Without AutoFlush, the characters could stay buffered in the writer when
                        // FlushFinalBlock closes the cipher, and they would be lost from the
                        // output.
                        cryptoStream.AutoFlush = true;

                        await WriteVectorAsync(resultStream, algorithm.IV);
                        await cryptoStream.WriteAsync(message);
                        crypto.FlushFinalBlock();

                        return resultStream.ToArray();
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Encrypt a message into base 64 string cipher text.
        /// </summary>
        /// <param name="message">Plain text</param>
        /// <param name="key">Encryption key</param>
        /// <typeparam name="TAlgorithm">Algorithm of encryption</typeparam>
        /// <returns>String in base 64</returns>
        public static async Task<string> EncryptAsStringAsync<TAlgorithm>(string message, byte[] key = null)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            try
            {
                using (var algorithm = new TAlgorithm())
                using (var resultStream = new MemoryStream())
                {
                    if (key == null)
                        key = _defaultKey;

                    var keybytes = GetKeyBytes(key, algorithm.KeySize);
                    algorithm.GenerateIV();

                    using (var encryptor = algorithm.CreateEncryptor(keybytes, algorithm.IV))
                    using (var crypto = new CryptoStream(resultStream, encryptor, CryptoStreamMode.Write))
                    using (var cryptoStream = new StreamWriter(crypto, _encoding))
                    {
                        cryptoStream.AutoFlush = true;

                        await WriteVectorAsync(resultStream, algorithm.IV);
                        await cryptoStream.WriteAsync(message);
                        crypto.FlushFinalBlock();

                        // Same byte layout as the byte-array overload, wrapped in Base64 text.
                        return Convert.ToBase64String(resultStream.ToArray());
                    }
                }
            }
            catch (CryptographicException)
            {
                // On a cryptographic failure this overload returns an empty string rather than
                // null.
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #endregion


        #region Decrypt

        #region Text Based

        /// <summary>
        /// offset and length mark one encrypted record in cipher, header included, in the layout
        /// written by the encrypt methods.
        /// </summary>
        public static async Task<string> DecryptAsStringAsync<TAlgorithm>(byte[] cipher, int offset, int length, byte[] key = null)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            try
            {
                using (var algorithm = new TAlgorithm())
                {
                    if (key == null)
                        key = _defaultKey;

                    var keybytes = GetKeyBytes(key, algorithm.KeySize);

                    byte[] iv;
                    // ivBlockLength is 4 plus the IV length taken from the prefix, which is the
                    // number of header bytes to skip.
                    var ivBlockLength = GetIv(cipher, offset, out iv);

                    // For example, with offset 0, length 52 and a 16-byte IV, the header is 20
                    // bytes and the ciphertext is the 32 bytes that start at index 20.
                    using (var inputStream = new MemoryStream(cipher, offset + ivBlockLength, length - ivBlockLength))
                    using (var decryptor = algorithm.CreateDecryptor(keybytes, iv))
                    using (var crypto = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
                    using (var decryptStream = new StreamReader(crypto, _encoding))
                    {
                        // A wrong key or a damaged record usually shows up as bad padding at the
                        // end of the read. That raises CryptographicException and leads to the
                        // empty string below.
                        return await decryptStream.ReadToEndAsync();
                    }
                }
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Stream Based

        /// <summary>
        /// Decrypts a message into stream asynchronously.
        /// </summary>
        /// <typeparam name="TAlgorithm">Algorithm of decryption</typeparam>
        /// <param name="cipher">Cipher bytes text</param>
        /// <param name="offset">Data offset</param>
        /// <param name="length">Data length</param>
        /// <param name="key">Encryption key</param>
        /// <returns>Return stream</returns>
        public static async Task<Stream> DecryptAsStreamAsync<TAlgorithm>(byte[] cipher, int offset, int length, byte[] key = null)
            where TAlgorithm : SymmetricAlgorithm, new()
        {
            try
            {
                using (var algorithm = new TAlgorithm())
                {
                    if (key == null)
                        key = _defaultKey;

                    var keybytes = GetKeyBytes(key, algorithm.KeySize);

                    byte[] iv;
                    var ivBlockLength = GetIv(cipher, offset, out iv);

                    using (var inputStream = new MemoryStream(cipher, offset + ivBlockLength, length - ivBlockLength))
                    using (var decryptor = algorithm.CreateDecryptor(keybytes, iv))
                    using (var crypto = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
                    {
                        // Created outside any using block so that it is still open when returned.
                        // The caller owns it and must dispose it.
                        var result = new MemoryStream();
                        await crypto.CopyToAsync(result);

                        // Rewound so that the caller reads the plaintext from its start.
                        result.Seek(0, SeekOrigin.Begin);
                        return result;
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #endregion

        #region Encryption Helpers

        /// <summary>
        /// Reads the 4-byte length written by WriteVectorAsync in the platform's byte order, then
        /// takes that many IV bytes after it. Take stops early if the buffer is shorter.
        /// </summary>
        private static int GetIv(byte[] buffer, int offset, out byte[] iv)
        {
            var length = BitConverter.ToInt32(buffer, offset);
            iv = buffer.Skip(offset + 4).Take(length).ToArray();

            return length + 4;
        }

        /// <summary>
        /// Writes the length prefix and the IV in one call. For a 16-byte IV this is 20 bytes.
        /// </summary>
        private static async Task WriteVectorAsync(Stream stream, byte[] iv)
        {
            var lengthPrefix = BitConverter.GetBytes(iv.Length);
            await stream.WriteAsync(lengthPrefix.Concat(iv).ToArray(), 0, lengthPrefix.Length + iv.Length);
        }

        /// <summary>
        /// The key bytes act as the password. With the fixed salt, hash and iterations, the same
        /// key and size always give the same output, which lets decrypt rebuild the encrypt key.
        /// </summary>
        private static byte[] GetKeyBytes(byte[] key, int keySize)
        {
            var pdb = new PasswordDeriveBytes(key, _salt, _hashAlgorithm, _iterations);
            return pdb.GetBytes(keySize / 8);
        }

        #endregion
    }
}
