/*
 * Checks that aEncryption.DecryptString undoes EncryptString under the same key, and that keys act
 * as 32 characters: a short key behaves like itself repeated, and characters past the 32nd are
 * dropped.
 */
using ValbeVel.Association;
using Xunit;

namespace ValbeVel.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void StringRoundTripsWithItsKey()
        {
            var encrypted = aEncryption.EncryptString("1981-Feb-02 10:11:12", "installation-id");

            Assert.NotEqual("1981-Feb-02 10:11:12", encrypted);
            Assert.Equal("1981-Feb-02 10:11:12", aEncryption.DecryptString(encrypted, "installation-id"));
        }

        [Fact]
        public void KeyRepeatsShortTextAndCutsLongText()
        {
            var encrypted = aEncryption.EncryptString("secret", "ab");

            // The decrypting key here is "ab" sixteen times, 32 characters in all.
            Assert.Equal("secret", aEncryption.DecryptString(encrypted, "abababababababababababababababab"));
            Assert.Equal("secret", aEncryption.DecryptString(aEncryption.EncryptString("secret", new string('k', 32) + "ignored"), new string('k', 32)));
        }
    }
}
