// Stand-in for Android's Java.Security.MessageDigest (Mono.Android): an incremental hash ("SHA" is SHA-1).
using System;
using System.Security.Cryptography;

namespace Java.Security
{
    public sealed class MessageDigest : Java.Lang.Object
    {
        private readonly IncrementalHash _hash;

        private MessageDigest(HashAlgorithmName algorithm)
        {
            _hash = IncrementalHash.CreateHash(algorithm);
        }

        public static MessageDigest GetInstance(string algorithm) => new MessageDigest(algorithm.ToUpperInvariant() switch
        {
            "SHA" or "SHA-1" or "SHA1" => HashAlgorithmName.SHA1,
            "SHA-256" => HashAlgorithmName.SHA256,
            "MD5" => HashAlgorithmName.MD5,
            _ => throw new ArgumentException($"{algorithm} MessageDigest not available")
        });

        public void Update(byte[] input) => _hash.AppendData(input);

        /// <summary>The hash of what was added; the digest starts over.</summary>
        public byte[] Digest() => _hash.GetHashAndReset();
    }
}
