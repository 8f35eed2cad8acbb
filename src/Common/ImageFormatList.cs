/*
 * Names six image file extensions, with jpeg and jpg both listed.
 */
namespace Com.Obtarix.KUpload.Common
{
	public enum ImageFormatList
	{
		jpeg,
		jpg,
		gif,
		png,
		tif,
		bmp
	}
}
