/*
 * Checks that Symmetric encrypts text to a string that differs from call to call and does not show
 * the plain text. It also checks that the byte and stream overloads decrypt from an offset within
 * a larger buffer, both with and without an explicit key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Lanrotor.Common.Cryptography;
using Xunit;

namespace Tests.LanrotorCommon
{
    public class CryptographyTests
    {
        [Fact]
        public async Task Symmetric_EncryptsAndDecryptsRoundTrip()
        {
            const string plain = "Passwort: äöü ✓";

            var first = await Symmetric<UTF8Encoding>.EncryptAsStringAsync<AesManaged>(plain);
            var second = await Symmetric<UTF8Encoding>.EncryptAsStringAsync<AesManaged>(plain);
            // Equal plain text gives different ciphers from call to call.
            Assert.NotEqual(first, second);
            Assert.DoesNotContain("Passwort", first);

            // Both decryptions read the cipher from an offset within a larger buffer.
            var cipher = new byte[] { 9, 9 }.Concat(Convert.FromBase64String(first)).ToArray();
            Assert.Equal(plain, await Symmetric<UTF8Encoding>.DecryptAsStringAsync<AesManaged>(cipher, 2, cipher.Length - 2));

            var key = Encoding.ASCII.GetBytes("another key");
            var bytes = new byte[] { 9 }.Concat(await Symmetric<UTF8Encoding>.EncryptAsync<AesManaged>(new MemoryStream(new byte[] { 1, 2, 3 }), key)).ToArray();
            using (var stream = await Symmetric<UTF8Encoding>.DecryptAsStreamAsync<AesManaged>(bytes, 1, bytes.Length - 1, key))
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)stream).ToArray());
            }
        }
    }
}
