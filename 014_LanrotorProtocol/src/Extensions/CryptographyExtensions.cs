/*
 * Encrypts and decrypts single strings with AES through Symmetric<UTF8Encoding>, blocking on the
 * async call's Result. Both methods return their input unchanged when the operation fails or its
 * result does not pass IsVisible.
 */
namespace Lanrotor.Protocol.Extensions
{
    using Lanrotor.Common.Cryptography;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;
    using System;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;

    public static class CryptographyExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string EncyptSingleOption(this string plain)
        {
            Contract.ArgumentNotNull(plain, nameof(plain));

            try
            {
                // Result blocks until the task ends; any failure, including an AggregateException,
                // is swallowed by the empty catch.
                var result = Symmetric<UTF8Encoding>.EncryptAsStringAsync<AesManaged>(plain).Result;

                if (result.IsVisible())
                {
                    return result;
                }
            }
            catch
            {
            }

            return plain;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string DecyptSingleOption(this string cipher)
        {
            Contract.ArgumentNotNull(cipher, nameof(cipher));

            try
            {
                // Cipher text must be Base64; malformed text throws FormatException and the input
                // comes back as is. Only that and AggregateException are swallowed.
                var block = Convert.FromBase64String(cipher);

                var result = Symmetric<UTF8Encoding>.DecryptAsStringAsync<AesManaged>(block, 0, block.Length).Result;

                if (result.IsVisible())
                {
                    return result;
                }
            }
            catch (FormatException)
            {
            }
            catch (AggregateException)
            {
            }

            return cipher;
        }
    }
}
