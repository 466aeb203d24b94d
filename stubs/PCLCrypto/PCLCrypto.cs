// Stand-in for PCLCrypto (WinRTCrypto.CryptographicBuffer/SymmetricKeyAlgorithmProvider/CryptographicEngine and
// NetFxCrypto.DeriveBytes): real AES and PBKDF2 on System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// Only AesCbcPkcs7 is defined here, while PCLCrypto's SymmetricAlgorithm names many more
    /// algorithms.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface ICryptographicKey
    {
    }

    public static class WinRTCrypto
    {
        public static CryptographicBufferImplementation CryptographicBuffer { get; } = new CryptographicBufferImplementation();

        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();

        public static CryptographicEngineImplementation CryptographicEngine { get; } = new CryptographicEngineImplementation();
    }

    public static class NetFxCrypto
    {
        public static DeriveBytesImplementation DeriveBytes { get; } = new DeriveBytesImplementation();
    }

    public class CryptographicBufferImplementation
    {
        public byte[] GenerateRandom(int length) => RandomNumberGenerator.GetBytes(length);
    }

    public class DeriveBytesImplementation
    {
        /// <summary>PBKDF2 with HMAC-SHA1 (Rfc2898DeriveBytes), the password taken as UTF-8.</summary>
        public byte[] GetBytes(string keyMaterial, byte[] salt, int iterations, int countBytes)
            => Rfc2898DeriveBytes.Pbkdf2(keyMaterial, salt, iterations, HashAlgorithmName.SHA1, countBytes);
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        /// <summary>
        /// The algorithm argument is ignored, and every provider here does AES-CBC with PKCS7
        /// padding; PCLCrypto opens the provider for the algorithm named.
        /// </summary>
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new SymmetricKeyAlgorithmProvider();
    }

    /// <summary>AES in CBC mode with PKCS7 padding.</summary>
    public class SymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            var aes = Aes.Create();
            aes.Key = keyMaterial;
            return new AesKey(aes);
        }
    }

    class AesKey : ICryptographicKey
    {
        internal readonly Aes Aes;

        internal AesKey(Aes aes) => Aes = aes;
    }

    /// <summary>Without an IV, CBC starts from an all-zero block.</summary>
    public class CryptographicEngineImplementation
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            var aes = ((AesKey)key).Aes;
            return aes.EncryptCbc(data, iv ?? new byte[aes.BlockSize / 8], PaddingMode.PKCS7);
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            var aes = ((AesKey)key).Aes;
            return aes.DecryptCbc(data, iv ?? new byte[aes.BlockSize / 8], PaddingMode.PKCS7);
        }
    }
}
