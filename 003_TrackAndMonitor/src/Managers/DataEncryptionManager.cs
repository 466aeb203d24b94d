using System;
using PCLCrypto;
using System.Text;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Helpers;

namespace TrackAndMonitor.Managers
{
    /// <summary>
    /// Encrypts strings with AES-CBC-PKCS7 using a key derived from a stored passphrase and salt.
    /// Both live in static fields and are shared by all instances.
    /// </summary>
    public class DataEncryptionManager : IDataEncryptionManager
    {
        private static string SYMMETRICKEY = null;

        private static byte[] Salt;

        private ISecureStorage SecureStorage;

        public DataEncryptionManager(ISecureStorage secureStorage)
        {
            SecureStorage = secureStorage;
            DataEncryptionSetup();

        }

        /// <summary>
        /// Derives 32 bytes, an AES-256 key, with 1000 iterations by default. The same passphrase
        /// and salt always give the same key.
        /// </summary>
        private byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return PCLCrypto.NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        private byte[] CreateSalt(int lengthInBytes)
        {
            return PCLCrypto.WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        public string EncryptAes(string data)
        {
            // Lazily reloads the salt if setup has not populated it.
            if(Salt == null)
            {
                Salt = SecureStorage.Retrieve("SALT_KEY");
            }

            return EncryptAes(data, Salt);
        }

        public string DecryptAes(string data)
        {
            if (Salt == null)
            {
                Salt = SecureStorage.Retrieve("SALT_KEY");
            }

            return DecryptAes(data, Salt);
        }

        private string EncryptAes(String data, byte[] salt)
        {
            // Null or empty input returns null instead of a ciphertext.
            if (data.IsNullOrEmpty())
            {
                return null;
            }

            byte[] keyToEncrypt = null;
            string responseObjectClone = string.Empty;

            // The key is derived again on every call, which costs 1000 iterations each time.
            var aesKey = CreateDerivedKey(SYMMETRICKEY, salt);

            var aes = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var symetricKey = aes.CreateSymmetricKey(aesKey);


            keyToEncrypt = System.Text.Encoding.UTF8.GetBytes(data);

            // Output is Base64 so it can be stored as text.
            return Convert.ToBase64String(WinRTCrypto.CryptographicEngine.Encrypt(symetricKey, keyToEncrypt));
        }

        /// <summary>
        /// Public overload; salt must be the one used to encrypt, or decryption fails on padding or
        /// gives wrong text.
        /// </summary>
        public string DecryptAes(String data, byte[] salt)
        {
            if (data.IsNullOrEmpty())
            {
                return null;
            }

            byte[] keyToEncrypt = null;
            byte[] decryptedKey = null;

            var aesKey = CreateDerivedKey(SYMMETRICKEY, salt);

            var aes = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

            var symetricKey = aes.CreateSymmetricKey(aesKey);

            // Throws on input that is not valid Base64.
            keyToEncrypt = Convert.FromBase64String(data);

            decryptedKey = WinRTCrypto.CryptographicEngine.Decrypt(symetricKey, keyToEncrypt);

            return Encoding.UTF8.GetString(decryptedKey, 0, decryptedKey.Length);
        }

        /// <summary>
        /// Creates the passphrase and salt once and reuses them afterwards. Replacing either stored
        /// value makes existing ciphertext unreadable.
        /// </summary>
        public void DataEncryptionSetup()
        {
            if (SecureStorage == null)
            {
                // Falls back to the app-wide storage when none was injected.
                SecureStorage = AppContext.SecureStorage;
            }

            if (SecureStorage.Contains("SYMMETRIC_KEY"))
            {
                SYMMETRICKEY = SecureStorage.RetrieveString("SYMMETRIC_KEY");


            }
            else
            {
                //Create token
                var guidString = Guid.NewGuid().ToString();
                SecureStorage.StoreString("SYMMETRIC_KEY", guidString);
                SYMMETRICKEY = guidString;
            }


            if (SecureStorage.Contains("SALT_KEY"))
            {
                Salt = SecureStorage.Retrieve("SALT_KEY");
            }
            else
            {
                var random = new System.Random();

                // The salt length is 16 to 63 bytes, since the upper bound of Next is exclusive.
                var saltLength = random.Next(16, 64);
                var newSalt = CreateSalt(saltLength);

                // Stored before use so later runs derive the same key.
                SecureStorage.Store("SALT_KEY", newSalt);

                Salt = newSalt;
            }
        }
    }
}
