/*
 * Stand-in for the PCLCrypto package, which is not served here: the members ValbeVel calls,
 * handed on to System.Security.Cryptography. AES-CBC with PKCS7 padding, 128 to 256-bit keys and
 * an all-zero IV when none is given.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    /// <summary>
    /// PCLCrypto's KeySizes also gives a minimum size and a step size. This stub's has only
    /// MaxSize, which AesProvider sets to 256.
    /// </summary>
    public class KeySizes
    {
        public int MaxSize { get; set; }
    }

    public interface ICryptographicKey
    {
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        IReadOnlyList<KeySizes> LegalKeySizes { get; }
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public interface ISymmetricKeyAlgorithmProviderFactory
    {
        ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
    }

    public static class WinRTCrypto
    {
        public static ICryptographicEngine CryptographicEngine { get; } = new AesEngine();
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new AesProviderFactory();
    }

    class AesKey : ICryptographicKey
    {
        public byte[] Material;
    }

    class AesProviderFactory : ISymmetricKeyAlgorithmProviderFactory
    {
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
        {
            return new AesProvider();
        }
    }

    class AesProvider : ISymmetricKeyAlgorithmProvider
    {
        public IReadOnlyList<KeySizes> LegalKeySizes { get; } = new[] { new KeySizes { MaxSize = 256 } };

        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new AesKey { Material = (byte[])keyMaterial.Clone() };
        }
    }

    class AesEngine : ICryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = Create(key, iv))
            using (var transform = aes.CreateEncryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = Create(key, iv))
            using (var transform = aes.CreateDecryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        static Aes Create(ICryptographicKey key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = ((AesKey)key).Material;
            aes.IV = iv ?? new byte[16];
            return aes;
        }
    }
}
