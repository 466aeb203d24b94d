using System.Security.Cryptography;
using DalroTec;

namespace Jallarel
{
    /// <summary>
    /// AES-256 over whole 16-byte blocks (ECB, no padding): the tracker commands and the
    /// authentication challenge are one or more blocks, so input and output have the same length.
    /// </summary>
    public class AES256Helper : IAES256Algorithm
    {
        public byte[] Encrypt(byte[] input, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptEcb(input, PaddingMode.None);
            }
        }

        public byte[] Decrypt(byte[] cipherText, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptEcb(cipherText, PaddingMode.None);
            }
        }
    }
}
