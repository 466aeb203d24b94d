/*
 * Declares byte-array encryption and decryption, each taking the key as a separate argument.
 */
namespace DalroTec
{
    public interface IAES256Algorithm
    {
        byte[] Encrypt(byte[] input, byte[] key);

        byte[] Decrypt(byte[] cipherText, byte[] key);
    }
}
