using System;
using System.IO;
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
            Assert.NotEqual(first, second);
            Assert.DoesNotContain("Passwort", first);

            var cipher = Convert.FromBase64String(first);
            Assert.Equal(plain, await Symmetric<UTF8Encoding>.DecryptAsStringAsync<AesManaged>(cipher, 0, cipher.Length));

            var key = Encoding.ASCII.GetBytes("another key");
            var bytes = await Symmetric<UTF8Encoding>.EncryptAsync<AesManaged>(new MemoryStream(new byte[] { 1, 2, 3 }), key);
            using (var stream = await Symmetric<UTF8Encoding>.DecryptAsStreamAsync<AesManaged>(bytes, 0, bytes.Length, key))
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)stream).ToArray());
            }
        }
    }
}
