/*
 * Checks that the Triple DES StringEncryption round-trips non-ASCII text with the right password
 * and throws CryptographicException with a wrong one. A license built on a test context must
 * reject empty, null and malformed keys while leaving the customer ID at zero.
 */
using System.Security.Cryptography;
using MimeNex.Licensing;
using MimeNex.Security;
using Xunit;

namespace MimeNex.Tests.Core
{
    public class SecurityTests
    {
        public class TestLicenseContext : DefaultLicenseContext
        {
            public override int ProductId => 103;
        }

        public class TestLicense : LicenseBase<TestLicense, TestLicenseContext>
        {
        }

        [Fact]
        public void StringEncryptionRoundTripsAndFailsOnWrongPassword()
        {
            string encrypted;
            // Separate instances for encrypting and decrypting show that the encrypted string plus
            // the password is all decryption needs.
            using (var crypt = StringEncryption.CreateTripleDes())
            {
                encrypted = crypt.Encrypt("geheim – äöü", "password");
            }
            // The plaintext word must not show through in the output.
            Assert.DoesNotContain("geheim", encrypted);

            using (var crypt = StringEncryption.CreateTripleDes())
            {
                Assert.Equal("geheim – äöü", crypt.Decrypt(encrypted, "password"));
                Assert.Throws<CryptographicException>(() => crypt.Decrypt(encrypted, "other"));
            }
        }

        [Fact]
        public void LicenseRejectsEmptyAndMalformedKeys()
        {
            var license = new TestLicense();
            // One license object is reused, so each rejected key must also leave CustomerId at 0
            // rather than keep an earlier value.
            foreach (var key in new[] { "", null, "AAAAA", "AAAAAAAAAAAAAAAAAAAAAAAAA", "AAAAAAAAAAAAAAAAAAAAAAA1", "aaaaaaaaaaaaaaaaaaaaaaaa", "ABCDEFGHIJKLMNOPQRSTUVWX" })
            {
                license.Key = key;
                Assert.False(license.IsValid());
                Assert.Equal(0, license.CustomerId);
            }
        }
    }
}
