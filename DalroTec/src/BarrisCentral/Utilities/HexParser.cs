/*
 * Converts bytes to and from several text forms: plain hex digits, "0x"-prefixed byte lists,
 * Base64 and one-character-per-byte ASCII. An instance decodes its input once in the constructor
 * and can then render the same bytes in any form. The static helpers also work alone; the advert
 * parsers use BytesToAddress to format 48-bit addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DalroTec.BarrisCentral.Utilities
{
	class HexParser
	{
		public enum DataType
		{
			Auto,
			Hex,
			Ascii,
			Base64,
			Array
		}

		private byte[] _input;

		/// <summary>
		/// Maps one hex digit of either case to its value 0 to 15, or to null for any other
		/// character.
		/// </summary>
		static byte? ConvertCharToByte(char c)
		{
			if (c >= '0' && c <= '9')
			{
				return (byte)(c - '0');
			}
			else if (c >= 'a' && c <= 'f')
			{
				return (byte)(c - 'a' + 10);
			}
			else if (c >= 'A' && c <= 'F')
			{
				return (byte)(c - 'A' + 10);
			}

			return null;
		}

		public HexParser(byte[] input)
		{
			_input = input;
		}

		public HexParser(string input, DataType type)
		{
			if (type == DataType.Hex)
			{
				_input = HexStringToBytes(input);
			}
			else if (type == DataType.Ascii)
			{
				_input = AsciiStringToBytes(input);
			}
			else if (type == DataType.Base64)
			{
				// Missing Base64 padding is restored: length 6 gets "==", length 7 gets "="; other
				// lengths reach the decoder unchanged.
				if (input.Length % 4 == 2)
				{
					input += "==";
				}
				else if (input.Length % 4 == 3)
				{
					input += "=";
				}

				_input = Convert.FromBase64String(input);
			}
			else if (type == DataType.Array)
			{
				_input = HexArrayStringToBytes(input);
			}
			else if (type == DataType.Auto)
			{
				try
				{
					_input = HexStringToBytes(input);
				}
				catch (Exception)
				{
					try
					{
						var paddedInput = input;
						if (paddedInput.Length % 4 == 2)
						{
							paddedInput += "==";
						}
						else if (input.Length % 4 == 3)
						{
							paddedInput += "=";
						}

						_input = Convert.FromBase64String(paddedInput);
					}
					catch (Exception)
					{
						try
						{
							_input = HexArrayStringToBytes(input);
						}
						catch (Exception)
						{
							_input = AsciiStringToBytes(input);
						}
					}
				}
			}
		}

		public string AsHex()
		{
			return BytesToHexString(_input);
		}

		public string AsAscii()
		{
			return BytesToAscii(_input);
		}

		public string AsArray()
		{
			return "[0x" + string.Join(", 0x", _input.Select(b => b.ToString("X2"))) + "]";
		}

		public string AsBase64()
		{
			return Convert.ToBase64String(_input);
		}

		public byte[] Bytes { get { return _input; } }

		public static byte[] HexArrayStringToBytes(string input)
		{
			var tempList = new List<byte>();
			// Only "0x" followed by two hex digits counts, and text between matches is ignored, so
			// "0x1A,0x2B" gives 0x1A, 0x2B.
			var matches = Regex.Matches(input, @"0x[0-9A-Fa-f]{2}");
			foreach (var match in matches)
			{
				var matchString = match.ToString();
				var highNibble = ConvertCharToByte(matchString[2]);
				var lowNibble = ConvertCharToByte(matchString[3]);
				if (highNibble == null || lowNibble == null)
				{
					throw new ArgumentException("String contains non-hex character(s)");
				}
				else
				{
					tempList.Add((byte)((highNibble << 4) | lowNibble));
				}
			}
			// No match at all throws, which lets the Auto constructor fall through to ASCII.
			if (tempList.Count() == 0)
			{
				throw new ArgumentException("String doesn't contain an array of hex bytes.");
			}
			return tempList.ToArray();
		}

		public static byte[] HexStringToBytes(string input)
		{
			// An odd length is rejected before decoding because every byte needs two digits.
			if (input.Length % 2 != 0)
			{
				throw new ArgumentException("Hex string length must be a multiple of 2");
			}

			var tempList = new List<byte>();
			for (int count = 0; count < input.Length; count += 2)
			{
				var highNibble = ConvertCharToByte(input[count]);
				var lowNibble = ConvertCharToByte(input[count + 1]);
				if (highNibble == null || lowNibble == null)
				{
					throw new ArgumentException("String contains non-hex character(s)");
				}
				else
				{
					tempList.Add((byte)((highNibble << 4) | lowNibble));
				}
			}

			return tempList.ToArray();
		}

		public static byte[] AsciiStringToBytes(string input)
		{
			var tempList = new List<byte>();
			foreach (char c in input)
			{
				// Each char keeps only its low 8 bits, so U+00E9 becomes 0xE9 and higher code
				// points lose their high byte.
				tempList.Add((byte)c);
			}

			return tempList.ToArray();
		}

		public static string HexStringToAscii(string input)
		{
			if (input.Length % 2 != 0)
			{
				throw new ArgumentException("Hex string length must be a multiple of 2");
			}

			var tempBuilder = new StringBuilder();
			for (int count = 0; count < input.Length; count += 2)
			{
				var highNibble = ConvertCharToByte(input[count]);
				var lowNibble = ConvertCharToByte(input[count + 1]);
				if (highNibble == null || lowNibble == null)
				{
					throw new ArgumentException("String contains non-hex character(s)");
				}
				else
				{
					tempBuilder.Append(Convert.ToChar((byte)((highNibble << 4) | lowNibble)));
				}
			}

			return tempBuilder.ToString();
		}


		public static string BytesToAddress(byte[] address, bool littleEndian = false)
		{
			if (address.Length != 6)
			{
				throw new ArgumentException("Address must be 6 bytes!");
			}

			// Little-endian input is printed last byte first: bytes 01 02 03 04 05 06 give
			// "06:05:04:03:02:01".
			if(littleEndian)
				return $"{address[5]:X2}:{address[4]:X2}:{address[3]:X2}:{address[2]:X2}:{address[1]:X2}:{address[0]:X2}";
			else
				return $"{address[0]:X2}:{address[1]:X2}:{address[2]:X2}:{address[3]:X2}:{address[4]:X2}:{address[5]:X2}";
		}

		public static bool TryHexStringToPrintableAscii(string input, out string output)
		{
			try
			{
				return TryBytesToPrintableAscii(HexStringToBytes(input), out output);
			}
			catch
			{
				output = null;
				return false;
			}
		}

		public static bool TryBytesToPrintableAscii(IEnumerable<byte> input, out string output)
		{
			if (IsPrintableAscii(input))
			{
				output = BytesToAscii(input);
				return true;
			}

			output = null;
			return false;
		}

		public static string BytesToHexString(IEnumerable<byte> bytes)
		{
			return string.Join("", bytes.Select(b => b.ToString("X2")));
		}

		public static string BytesToAscii(IEnumerable<byte> bytes)
		{
			// Zero bytes are dropped, so a zero-padded buffer converts to its text without NUL
			// characters.
			return string.Join("", bytes.Where(b => b != 0).Select(b => Convert.ToChar(b)));
		}

		public static bool IsPrintableAscii(IEnumerable<byte> bytes)
		{
			// Accepts zero, bytes below 128 that are not control characters, and whitespace
			// controls such as tab and newline; 0x7F and every byte of 128 or more fail. An empty
			// sequence passes.
			return bytes.All(b => b == 0 || 
			                      !((b >= 128) || char.IsControl((char)b)) ||
				                    (b < 128 && char.IsWhiteSpace((char)b)));
		}

		public static ulong BytesToInteger(IEnumerable<byte> bytes, bool bigEndian=false)
		{
			ulong x = 0;
			// With bigEndian false the first byte ends up most significant, so 01 02 gives 0x0102;
			// with true the order is reversed, giving 0x0201.
			if (bigEndian)
			{
				foreach (byte b in bytes.Reverse())
				{
					x = (x << 8) | b;
				}
			}
			else
			{
				foreach (byte b in bytes)
				{
					x = (x << 8) | b;
				}
			}
			return x;
		}
	}
}
