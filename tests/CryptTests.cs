/*
 * Tests the IEncrypt implementations. MacCrypt round-trips data, throws on bad input or a bad key,
 * and provides MD5 helpers that give 32- and 16-character hex digests. DefaultCrypt returns its
 * argument unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Util.Tests
{
    public class CryptTests
    {
        [Fact]
        public void MacCryptRoundTrips()
        {
            IEncrypt crypt = new MacCrypt();
            byte[] plain = Encoding.UTF8.GetBytes("some plain text");
            byte[] secret = crypt.Encrypt(plain);
            Assert.NotEqual(plain, secret);
            Assert.Equal(plain, crypt.Decrypt(secret));
        }

        [Fact]
        public void FailuresThrowInsteadOfPassingDataThrough()
        {
            // Five arbitrary bytes are not valid ciphertext, so Decrypt must throw a
            // CryptographicException rather than hand them back.
            Assert.ThrowsAny<CryptographicException>(() => new MacCrypt().Decrypt(new byte[] { 1, 2, 3, 4, 5 }));
            // rgbKey is static and shared by every MacCrypt, so the original key is saved here and
            // restored in finally to leave other tests unaffected.
            byte[] key = MacCrypt.rgbKey;
            // Encrypt rejects a three-byte key with an ArgumentException.
            MacCrypt.rgbKey = new byte[] { 1, 2, 3 };
            try
            {
                Assert.ThrowsAny<ArgumentException>(() => new MacCrypt().Encrypt(Encoding.UTF8.GetBytes("plain")));
            }
            finally
            {
                MacCrypt.rgbKey = key;
            }
        }

        [Fact]
        public void Md5Helpers()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MacCrypt.GetMD5_32("abc", "utf-8"));
            // The 16-character form is characters 8 through 23 of the 32-character digest, in
            // upper case.
            Assert.Equal("3CD24FB0D6963F7D", MacCrypt.GetMd5_16("abc"));
        }

        [Fact]
        public void DefaultCryptPassesThrough()
        {
            byte[] data = { 9, 8, 7 };
            IEncrypt crypt = new DefaultCrypt();
            // Assert.Same checks that the very same array instance comes back, not an equal copy.
            Assert.Same(data, crypt.Encrypt(data));
            Assert.Same(data, crypt.Decrypt(data));
        }
    }
}
