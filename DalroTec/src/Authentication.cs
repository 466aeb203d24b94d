using System;
using System.Security.Cryptography;

namespace DalroTec
{
	/// <summary>
	/// Builds a 16-byte challenge and later checks the device's encrypted reply against the CRC
	/// kept from that challenge.
	/// </summary>
	public class Authentication
	{
		IAES256Algorithm _aes256;
		private System.Random _random;
		/// <summary>
		/// One shared generator for all instances, so every use is locked.
		/// </summary>
		private static readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();
		ushort _crc;
		public IAES256Algorithm AES256
		{
			set => _aes256 = value;
			get => _aes256;
		}

		public Authentication()
		{
			_random = new Random();
		}

		/// <summary>
		/// Each call replaces the stored CRC, so only the reply to the most recent challenge can
		/// pass the check. Returns null when no AES implementation has been set.
		/// </summary>
		public byte[] GeneralLoTCBytes(byte[] projectKey)
		{
			var randArray = new byte[14];
			lock (_rng)
			{
				_rng.GetBytes(randArray);
			}
			// The CRC covers only the 14 random bytes. It is kept for the response check rather
			// than being written into the challenge.
			_crc = BytesHelper.Crc_Do_Block_u8(randArray);

			var dataToEncrypt = new byte[16];                                    // Send 14 rand bytes + 2 bytes crc = 16
			Array.Copy(randArray, dataToEncrypt, 14);       // Put the 14 random bytes in place
			Array.Clear(dataToEncrypt, 14, 2);             // Leave last 2 byte free,means keep it 0 at the time of crc calculation
			if (_aes256 != null)
			{
				return _aes256.Encrypt(dataToEncrypt, projectKey);
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Passes only if the reply is 16 bytes, decrypts to 16 bytes, and its last two bytes equal
		/// the CRC from the latest challenge.
		/// </summary>
		public bool CheckLOTCResponse(byte[] response, byte[] deviceKey)
		{
			// response 16 bytes
			// 14 rand + 2 crc
			// Serial data as it was recevded from trascever
			if (response == null || response.Length != 16)
				return false;

			if (_aes256 == null)
				return false;

			var decryptedData = _aes256.Decrypt(response, deviceKey);

			if (decryptedData == null || decryptedData.Length != 16)
				return false;

			// The crc is held in the last 2 bytes
			if (BitConverter.ToUInt16(decryptedData, 14) != _crc)
				return false;

			return true;
		}

	}
}
