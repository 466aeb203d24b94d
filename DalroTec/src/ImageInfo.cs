/*
 * Pairs an original firmware version with an image update offset; ToString prints both for logs.
 */
namespace DalroTec
{
	public class ImageInfo
	{
		public int OriginalFWVersion { get; set; }
		public int ImageUpdateOffset { get; set; }


		public override string ToString()
		{
			return string.Format("[ImageInfo: OriginalFWVersion={0}, ImageUpdateOffset={1}]", OriginalFWVersion, ImageUpdateOffset);
		}
	}



}
