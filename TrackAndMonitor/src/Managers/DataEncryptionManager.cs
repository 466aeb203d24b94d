/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, under a key derived from
 * a stored secret and salt. The constructor runs DataEncryptionSetup, which loads the secret and
 * salt from secure storage, or creates and stores them when they are missing. Both are held in
 * static fields shared by every instance. Each encrypt or decrypt call derives the key again, then
 * works on UTF-8 text with Base64 output, and reloads the salt from storage if the static field is
 * still null.
 */
using System;
using PCLCrypto;
using System.Text;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Helpers;

namespace TrackAndMonitor.Managers
{
    public class DataEncryptionManager : IDataEncryptionManager
    {
        /// <summary>
        /// Static, so every instance uses the secret from the last DataEncryptionSetup call. It
        /// stays null until setup runs.
        /// </summary>
        private static string SYMMETRICKEY = null;

        private static byte[] Salt;

        private ISecureStorage SecureStorage;

        public DataEncryptionManager(ISecureStorage secureStorage)
        {
            SecureStorage = secureStorage;
            DataEncryptionSetup();

        }

        /// <summary>
        /// With the defaults this gives a 32-byte key, which selects AES-256, after 1000
        /// iterations. The same password and salt always give the same key.
        /// </summary>
        private byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return PCLCrypto.NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        /// <summary>
        /// Returns lengthInBytes random bytes from the platform's buffer generator.
        /// </summary>
        private byte[] CreateSalt(int lengthInBytes)
        {
            return PCLCrypto.WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        public string EncryptAes(string data, bool fixedIv = false)
        {
            if(Salt == null)
            {
                Salt = SecureStorage.Retrieve("SALT_KEY");
            }

            return EncryptAes(data, Salt, fixedIv);
        }

        public string DecryptAes(string data)
        {
            if (Salt == null)
            {
                Salt = SecureStorage.Retrieve("SALT_KEY");
            }

            return DecryptAes(data, Salt);
        }

        private string EncryptAes(String data, byte[] salt, bool fixedIv)
        {
            // Null or empty input returns null, so callers never get an encrypted empty string.
            if (data.IsNullOrEmpty())
            {
                return null;
            }

            byte[] plainBytes = null;

            // Derivation needs SYMMETRICKEY, so DataEncryptionSetup must have run first. The
            // constructor makes sure of this.
            var aesKey = CreateDerivedKey(SYMMETRICKEY, salt);

            var aes = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
            var symetricKey = aes.CreateSymmetricKey(aesKey);


            plainBytes = System.Text.Encoding.UTF8.GetBytes(data);

            // Output is Base64 so it can be stored as text. A random IV goes before the ciphertext
            // as "iv:ciphertext"; with fixedIv, CBC starts from a zero block, so equal text gives
            // equal output.
            var iv = fixedIv ? null : WinRTCrypto.CryptographicBuffer.GenerateRandom(16);
            var cipherText = Convert.ToBase64String(WinRTCrypto.CryptographicEngine.Encrypt(symetricKey, plainBytes, iv));
            return iv == null ? cipherText : Convert.ToBase64String(iv) + ":" + cipherText;
        }

        /// <summary>
        /// Takes the salt explicitly. Text encrypted under another salt or secret derives a
        /// different key and will not decrypt here.
        /// </summary>
        public string DecryptAes(String data, byte[] salt)
        {
            if (data.IsNullOrEmpty())
            {
                return null;
            }

            byte[] cipherBytes = null;
            byte[] plainBytes = null;

            var aesKey = CreateDerivedKey(SYMMETRICKEY, salt);

            var aes = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

            var symetricKey = aes.CreateSymmetricKey(aesKey);

            // Throws on input that is not valid Base64. Text without an "iv:" part was written with
            // the zero IV.
            var parts = data.Split(':');
            cipherBytes = Convert.FromBase64String(parts[parts.Length - 1]);

            // When an IV part is present, it is decoded and used as the IV. A value with no colon
            // is decrypted with a null IV.
            plainBytes = WinRTCrypto.CryptographicEngine.Decrypt(symetricKey, cipherBytes, parts.Length > 1 ? Convert.FromBase64String(parts[0]) : null);

            return Encoding.UTF8.GetString(plainBytes, 0, plainBytes.Length);
        }

        public void DataEncryptionSetup()
        {
            if (SecureStorage == null)
            {
                // When the constructor got null, the app-wide storage is used instead.
                SecureStorage = AppContext.SecureStorage;
            }

            // A stored secret is reused, so text encrypted in earlier runs can still be decrypted.
            // Otherwise a new GUID string is stored and becomes the secret.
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

                // Random.Next excludes its upper bound, so the salt is 16 to 63 bytes long. For
                // example, a draw of 40 gives a 40-byte salt.
                var saltLength = random.Next(16, 64);
                var newSalt = CreateSalt(saltLength);

                // The salt is stored before it is used, so later runs derive the same key.
                SecureStorage.Store("SALT_KEY", newSalt);

                Salt = newSalt;
            }
        }
    }
}
