/*
 * Encrypts purchase dates and strings with AES-CBC and PKCS7, keyed per installation. Strings
 * become UTF-16 bytes, are encrypted with a key built by KeyFromString and are returned as Base64.
 * Dates are encrypted twice, first with the installation id and then with the constant Guid text,
 * and Decrypt removes the layers in reverse order.
 */
using Newtonsoft.Json;
using PCLCrypto;
using System;
using System.Text;

namespace ValbeVel.Association
{
    internal class aEncryption
    {
        // Hard coded key is just need to ensure that users can't decompile the App Executable and get check the reference to find the base key for encryption
        private readonly static Guid HARD_CODED_KEY = Guid.Parse("11111111-1111-1111-1111-111111111111");

        /// <summary>
        /// Generate a key for the file encryption. The key encrypts the date of the last purchase and can be used to decrypt the same date.
        /// </summary>
        /// <returns>The key to encrypt and decrypt files used for importing/exporting</returns>
        public static string GetKey()
        {
            return EncryptString(HARD_CODED_KEY.ToString(), aSettings.GetUniqueInstallationID());
        }

        public static string Encrypt(DateTime DateToEncrypt)
        {
            // Time of day is dropped, so moments on the same day encrypt alike.
            DateTime d = new DateTime(DateToEncrypt.Year, DateToEncrypt.Month, DateToEncrypt.Day);
            // The day becomes whole hours since a fixed base date, multiplied by the first byte of
            // the constant Guid. Decrypt divides by the same byte, so a date two days after the
            // base gives 48 times that byte and decodes back to 48 hours.
            string temp = EncryptString((((long)(d.Subtract(new DateTime(1985, 02, 02)).TotalHours))*HARD_CODED_KEY.ToByteArray()[0]).ToString(), aSettings.GetUniqueInstallationID());
            return EncryptString(temp, HARD_CODED_KEY.ToString());
        }

        public static DateTime Decrypt(string EncryptedDate)
        {
            string temp = DecryptString(EncryptedDate, HARD_CODED_KEY.ToString());
            temp = DecryptString(temp, aSettings.GetUniqueInstallationID());

            long hours = long.Parse(temp) / HARD_CODED_KEY.ToByteArray()[0];
            return new DateTime(1985, 02, 02).AddHours(hours);
        }

        public static string EncryptString(string StringToEncrypt, string Key)
        {
            return Convert.ToBase64String(WinRTCrypto.CryptographicEngine.Encrypt(KeyFromString(Key), Encoding.Unicode.GetBytes(StringToEncrypt)));
        }

        public static string DecryptString(string EncryptedString, string Key)
        {
            var temp = WinRTCrypto.CryptographicEngine.Decrypt(KeyFromString(Key), Convert.FromBase64String(EncryptedString));
            return Encoding.Unicode.GetString(temp, 0, temp.Length);
        }

        public static ICryptographicKey KeyFromString(string Key)
        {
            ISymmetricKeyAlgorithmProvider algorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            int KeySize = algorithm.LegalKeySizes[0].MaxSize / 8;
            StringBuilder keyStringValue = new StringBuilder(KeySize);
            int index = 0;
            // Key characters repeat cyclically until the builder reaches the key size in
            // characters. With a 256-bit maximum, 32 characters are taken, so a 36-character Guid
            // text is cut and a short key is repeated; an empty key throws on Key[0].
            while (keyStringValue.Length < KeySize)
            {
                keyStringValue.Append(Key[index]);
                index++;
                if (index >= Key.Length) index = 0;
            }

            return algorithm.CreateSymmetricKey(Encoding.UTF8.GetBytes(keyStringValue.ToString()));
        }
    }
}
