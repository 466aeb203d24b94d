/*
 * Reads unsigned fields of 1 to 64 bits from a byte array, least significant bit first, so bit 0
 * of byte 0 is the first bit. A single cursor, bitIndex, is shared by every read, so calls must
 * follow the field order of the format being decoded. Reading past the end throws
 * IndexOutOfRangeException, which each Try method turns into a false return.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalroTec.BarrisCentral.Utilities
{
	public class BitStream
	{
		private readonly byte[] RawBytes;
		private int bitIndex;

		public BitStream(IEnumerable<byte> bytes)
		{
			RawBytes = bytes.ToArray();
			bitIndex = 0;
		}

		public ulong ReadValue(int valueBitCount)
		{
			if (valueBitCount <= 0 || valueBitCount > 64)
			{
				throw new System.ArgumentException();
			}

			int byteIndex = bitIndex / 8;
			int localBitIndex = bitIndex % 8;
			ulong value;

			if (valueBitCount + localBitIndex <= 8)
			{
				byte bitMask = (byte)((1 << valueBitCount) - 1);
				value = (ulong)(RawBytes[byteIndex] >> localBitIndex) & bitMask;
			}
			else
			{
				// Example: with the cursor at bit 5 and 6 bits read, bits 5 to 7 of the first byte
				// become bits 0 to 2, and bits 0 to 2 of the next byte become bits 3 to 5.
				int remainingBits = valueBitCount + localBitIndex - 8;

				value = (ulong)RawBytes[byteIndex++] >> localBitIndex;
				localBitIndex = 8 - localBitIndex;
				while (remainingBits >= 8)
				{
					value |= (ulong)RawBytes[byteIndex++] << localBitIndex;
					remainingBits -= 8;
					localBitIndex += 8;
				}
				if (remainingBits > 0)
				{
					value |= ((ulong)RawBytes[byteIndex] & (ulong)(byte.MaxValue >> (8 - remainingBits))) << localBitIndex;
				}
			}

			// The cursor moves only after all bytes were read, so a ReadValue that throws leaves
			// it unchanged.
			bitIndex += valueBitCount;

			return value;
		}

		public bool TryReadValue(int valueBitCount, out ulong value)
		{
			try
			{
				value = ReadValue(valueBitCount);
				return true;
			}
			catch (System.IndexOutOfRangeException)
			{
				value = 0;
				return false;
			}
		}

		/// <summary>
		/// Whole bytes are read first, then any leftover bits form a final short byte; 48 bits give
		/// 6 bytes.
		/// </summary>
		public byte[] ReadBlock(int blockBitCount)
		{
			List<byte> tempList = new List<byte>();

			while (blockBitCount >= 8)
			{
				tempList.Add((byte)ReadValue(8));
				blockBitCount -= 8;
			}

			if (blockBitCount > 0)
			{
				tempList.Add((byte)ReadValue(blockBitCount));
			}

			return tempList.ToArray();
		}

		/// <summary>
		/// Variable length encoding
		/// </summary>
		public ulong ReadVariableValue(int fixedBitLength)
		{
			// A run of 1 bits ended by a 0 gives the high part placed above the fixed bits: with 3
			// fixed bits, 1,1,0 followed by 5 gives 2<<3 | 5 = 21.
			ulong highBitQuantity = 0;
			while (ReadBit() > 0)
			{
				highBitQuantity++;
			}
			return ReadValue(fixedBitLength) | (highBitQuantity << fixedBitLength);
		}

		public bool TryReadVariableValue(int fixedBitLength, out ulong value)
		{
			try
			{
				value = ReadVariableValue(fixedBitLength);
				return true;
			}
			catch (System.IndexOutOfRangeException)
			{
				value = 0;
				return false;
			}
		}

		/// <summary>
		/// A leading 0 bit marks the element absent and returns null without reading a value.
		/// </summary>
		public ulong? ReadBitListFixedValue(int valueBitCount)
		{
			if (ReadBit() != 0)
			{
				return ReadValue(valueBitCount);
			}
			return null;
		}

		public bool TryReadBitListFixedValue(int valueBitCount, out ulong? value)
		{
			try
			{
				value = ReadBitListFixedValue(valueBitCount);
				return true;
			}
			catch (System.IndexOutOfRangeException)
			{
				value = null;
				return false;
			}
		}

		public ulong? ReadBitListVariableValue(int fixedBitCount)
		{
			if (ReadBit() != 0)
			{
				return ReadVariableValue(fixedBitCount);
			}
			return null;
		}

		public bool TryReadBitListVariableValue(int fixedBitCount, out ulong? value)
		{
			try
			{
				value = ReadBitListVariableValue(fixedBitCount);
				return true;
			}
			catch (System.IndexOutOfRangeException)
			{
				value = null;
				return false;
			}
		}

		private byte ReadBit()
		{
			int byteIndex = bitIndex / 8;
			int localBitIndex = bitIndex % 8;

			byte value = (byte)((RawBytes[byteIndex] >> localBitIndex) & 1);

			bitIndex++;

			return value;
		}
	}
}
