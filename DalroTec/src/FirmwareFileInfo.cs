/*
 * Plain holder for a firmware file's offset, signature, image version, CRC16, length and reserved
 * fields, plus its raw bytes; ToString prints every field except RawData.
 */
namespace DalroTec
{
	public class FirmwareFileInfo
	{

		public int Offset { get; set; }
		public int Signature { get; set; }
		public int ImageVersion { get; set; }
		public int CRC16 { get; set; }
		public int ImageLength { get; set; }
		public int Reserved { get; set; }
		public byte[] RawData;

		public override string ToString()
		{
			return string.Format("[FirmwareFileInfo: Offset={0}, Signature={1}, ImageVersion={2}, CRC16={3}, ImageLength={4}, Reserved={5}]", Offset, Signature, ImageVersion, CRC16, ImageLength, Reserved);
		}
	}
}
