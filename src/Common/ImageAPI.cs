using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.UpFile;
using Com.Obtarix.KUpload.Util.Exif;
using Com.Obtarix.KUpload.Util;
using System.Drawing.Drawing2D;

namespace Com.Obtarix.KUpload.Common
{
    public class ImageApi : IDisposable
    {
        public ImageApi() { }
        public void Dispose() { GC.SuppressFinalize(this); }

        ///  View an original file and save it to new file.
        /// <summary>
        /// View an original file and save it to new file.
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path</param>
        /// <param name="pSuffix">If it is null or empty, source file will be translated.
        /// <para>Otherwise, a new file will be created by adding a specified character string behind the source file name</para></param>
        /// <param name="pNewWidth">width size of target file.
        /// <para>If it is 0, the size will be set in proportion to height size of target file.</para></param>
        /// <param name="pNewHeight">height size of target file.
        /// <para>If it is 0, the size will be set in proportion to width size of target file.</para></param>
        /// <param name="pDeleteSourceFile">Determine whether to delete original file or not.
        /// <para>If true, source file will be deleted. If pSuffix is null or empty, source file name will be the same with target file</para></param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <returns> target file path</returns>
        /// <exception cref="System.Exception"></exception>
        /// <example> This example shows how to use the MakeThumbnail() method to create a new Thumb_dnld_image.jpg in thumbnailDir
        /// <code>
        ///		MakeThumbnail("ImageAPI", null, 50, 100, true, 95);		//new file is Thumb_dnld_image.jpg
        /// </code>
        /// </example>
        public static string MakeThumbnail(string pSourceFileFullPath, string pSuffix, int pNewWidth, int pNewHeight, bool pDeleteSourceFile, long pJpegQuality)
        {
            // An empty return means nothing was written: either the extension is not in
            // ImageFormatList or the computed size had a zero side.
            string retFileName = string.Empty;
            // Quality 0 or below, or above 100, becomes 100; 1 to 100 pass through unchanged.
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    string targetFileFullPath = string.Empty;
                    // When the result must replace the source, the output goes first to a
                    // GUID-named sibling, because the source is still being read while the output
                    // is written.
                    if (string.IsNullOrEmpty(pSuffix))
                    {
                        // LastIndexOf('.') assumes the path has an extension; CheckImageFormat
                        // above has already required one from ImageFormatList.
                        int pos = pSourceFileFullPath.LastIndexOf('.');
                        targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                        targetFileFullPath += "_" + Guid.NewGuid().ToString();
                        targetFileFullPath += pSourceFileFullPath.Substring(pos);
                    }
                    else
                    {
                        int pos = pSourceFileFullPath.LastIndexOf('.');
                        targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                        targetFileFullPath += pSuffix;
                        targetFileFullPath += pSourceFileFullPath.Substring(pos);
                    }

                    // pIsSizeOver is false here, so a thumbnail is never larger than the source.
                    Size newSize = GetImageNewSize(pSourceFileFullPath, pNewWidth, pNewHeight, false);
                    string extName = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();
                    if (ImageResize(pSourceFileFullPath, targetFileFullPath, newSize, extName, pJpegQuality))
                    {
                        // An empty suffix always deletes the source, even when pDeleteSourceFile
                        // is false, because the output is then renamed over the source below.
                        if (pDeleteSourceFile || string.IsNullOrEmpty(pSuffix))
                            File.Delete(pSourceFileFullPath);

                        if (string.IsNullOrEmpty(pSuffix))
                        {
                            // The temporary GUID file takes the source's name, so the caller gets
                            // back the original path.
                            File.Move(targetFileFullPath, pSourceFileFullPath);
                            retFileName = pSourceFileFullPath;
                        }
                        else
                        {
                            retFileName = targetFileFullPath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] MakeThumbnail: " + ex.Message);
                }
            }

            return retFileName;
        }

        ///  The new file save to target directory as the reference to original file
        /// <summary>
        ///  The new file save to target directory as the reference to original file
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path</param>
        /// <param name="pTargetFileFullPath">Target file full path</param>
        /// <param name="pNewWidth">width size of target file.
        /// <para>If it is 0, the size will be set in proportion to height size of target file.</para></param>
        /// <param name="pNewHeight">height size of target file.
        /// <para>If it is 0, the size will be set in proportion to width size of target file.</para></param>
        /// <param name="pDeleteSourceFile">Determine whether to delete original file or not</param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <returns>target file path</returns>
        /// <exception cref="System.Exception"></exception>
        /// <example> This example shows how to use the MakeThumbnailEX() method to create a new file
        /// <code>
        ///		MakeThumbnailEX("ImageAPI", "ImageAPI/thumbs", 50, 100, true, 95);		//new file is ImageAPI/thumbs/Thumb_dnld_image.jpg
        /// </code>
        /// </example>
        public static string MakeThumbnailEX(string pSourceFileFullPath, string pTargetFileFullPath, int pNewWidth, int pNewHeight, bool pDeleteSourceFile, long pJpegQuality)
        {
            string retFileName = string.Empty;
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                // The output format comes from the target's extension, so giving the target a
                // different extension also converts the format.
                string extName = Path.GetExtension(pTargetFileFullPath).Replace(".", "").ToLower();
                try
                {
                    // pIsSizeOver is true, so this variant can also enlarge the image.
                    Size newSize = GetImageNewSize(pSourceFileFullPath, pNewWidth, pNewHeight, true);
                    if (ImageResize(pSourceFileFullPath, pTargetFileFullPath, newSize, extName, pJpegQuality))
                    {
                        if (pDeleteSourceFile)
                            File.Delete(pSourceFileFullPath);

                        retFileName = pTargetFileFullPath;
                    }
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] MakeThumbnailEX: " + ex.Message);
                }
            }

            return retFileName;
        }

        ///  The image of the original file will be overwritten after the file type conversion.
        /// <summary>
        ///  The image of the original file will be overwritten after the file type conversion.<para></para>
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path</param>
        /// <param name="pSuffix">If it is null or empty, source file will be translated. 
        /// <para>Otherwise, a new file will be created by adding a specified character string behind the source file name</para></param>
        /// <param name="pNewFormat">The file format to translate the original file</param>
        /// <param name="pSkipSameFormat">Skip the file type conversion if the format is the same as the specified file format</param>
        /// <param name="pDeleteSourceFile">Determine whether to delete original file or not.
        /// <para>If true, source file will be deleted. If pSuffix is null or empty, source file name will be the same with target file</para></param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <returns>target file path</returns>
        /// <exception cref="System.Exception"></exception>
        /// <example> This example shows how to use the ConvertImageFormat() method to create the JPG file using the BMP file
        /// <code>
        ///		ConvertImageFormat("C:/original_image.bmp", null, ImageFormatList.JPG, false, true, 95);		//original_image.jpg
        ///		ConvertImageFormat("C:/original_image.bmp", "test", ImageFormatList.JPG, false, false, 95);		//original_image_test.jpg
        /// </code>
        /// </example>
        public static string ConvertImageFormat(string pSourceFileFullPath, string pSuffix, ImageFormatList pNewFormat, bool pSkipSameFormat, bool pDeleteSourceFile, long pJpegQuality)
        {
            string retFileName = string.Empty;
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    string newExt = pNewFormat.ToString().ToLower();
                    string orgExt = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();
                    bool isSameExt = false;
                    string targetFileFullPath = string.Empty;

                    // With skipping on and the format unchanged, the source path is returned
                    // without touching the file.
                    if (pSkipSameFormat && orgExt.ToLower().Equals(newExt))
                        return pSourceFileFullPath;

                    if (string.IsNullOrEmpty(pSuffix))
                    {
                        int pos = pSourceFileFullPath.LastIndexOf('.');
                        targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                        // Converting to the same extension with no suffix would give the source's
                        // own name, so a GUID is inserted to keep the output apart while the
                        // source is still open.
                        if (newExt.Equals(orgExt))
                        {
                            targetFileFullPath += "_" + Guid.NewGuid().ToString();
                            isSameExt = true;
                        }
                        // The new extension comes from the enum name in lower case;
                        // ImageFormatList.JPG gives ".jpg".
                        targetFileFullPath = targetFileFullPath + "." + newExt;
                    }
                    else
                    {
                        int pos = pSourceFileFullPath.LastIndexOf('.');
                        targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                        targetFileFullPath += pSuffix;
                        targetFileFullPath = targetFileFullPath + "." + newExt;
                    }

                    // Both sizes are 0, so the image keeps its dimensions and only the encoding
                    // changes.
                    Size newSize = GetImageNewSize(pSourceFileFullPath, 0, 0, false);
                    if (ImageResize(pSourceFileFullPath, targetFileFullPath, newSize, newExt, pJpegQuality))
                    {
                        if (pDeleteSourceFile)
                        {
                            File.Delete(pSourceFileFullPath);

                            // Only a same-format rewrite is renamed back over the source; a real
                            // conversion keeps its new extension, such as "a.bmp" becoming
                            // "a.jpg".
                            if (isSameExt)
                            {
                                File.Move(targetFileFullPath, pSourceFileFullPath);
                                retFileName = pSourceFileFullPath;
                            }
                            else
                            {
                                retFileName = targetFileFullPath;
                            }
                        }
                        else
                            retFileName = targetFileFullPath;
                    }
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] ConvertImageFormat: " + ex.Message);
                }
            }

            return retFileName;
        }

        ///	Set the size of the original file
        /// <summary>
        /// Set the size of the original file
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path</param>
        /// <param name="pNewWidth">width size of target file.
        /// <para>If it is 0, the size will be set in proportion to height size of target file.</para></param>
        /// <param name="pNewHeight">height size of target file.
        /// <para>If it is 0, the size will be set in proportion to width size of target file.</para></param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <exception cref="System.Exception"></exception>
        /// <example> This example shows how to use the ConvertImageSize() method to resize an original file to new size.
        /// <code>
        ///		ConvertImageSize("C:/original_image.jpg", 492, 0, 95);		//original file size was (984, 984) ==> original_image.jpg's size becomes (492, 492)
        /// </code>
        /// </example>
        public static void ConvertImageSize(string pSourceFileFullPath, int pNewWidth, int pNewHeight, long pJpegQuality)
        {
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    string targetFileFullPath = string.Empty;
                    int pos = pSourceFileFullPath.LastIndexOf('.');
                    targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                    targetFileFullPath += "_" + Guid.NewGuid().ToString();
                    targetFileFullPath += pSourceFileFullPath.Substring(pos);

                    string extName = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();

                    // pIsSizeOver is true, so the image can be enlarged as well as reduced.
                    Size newSize = GetImageNewSize(pSourceFileFullPath, pNewWidth, pNewHeight, true);
                    if (ImageResize(pSourceFileFullPath, targetFileFullPath, newSize, extName, pJpegQuality))
                    {
                        // The source is replaced only after a successful resize; a zero-size
                        // result leaves it untouched.
                        File.Delete(pSourceFileFullPath);
                        File.Move(targetFileFullPath, pSourceFileFullPath);
                    }
                }
                catch(Exception ex)
                {
                    throw new System.Exception("[Image API Error] ConvertImageSize: " + ex.Message);
                }
            }
        }

        ///	Dilate or reduce the size of the original file according to the percents.
        /// <summary>
        /// Dilate or reduce the size of the original file according to the percents.
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path</param>
        /// <param name="pPercent">The percentage to set a new size of image.
        /// <para> ep) 50 = 50% of original image size</para></param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <exception cref="System.Exception"></exception>
        /// <example> This example shows how to use the ConvertImageSizeByPercent() method to resize an original file to new size.
        /// <code>
        ///		ConvertImageSizeByPercent("C:/original_image.jpg", 50f, 95);		//original file size was (984, 984) ==> original_image.jpg's size becomes (492, 492)
        /// </code>
        /// </example>
        public static void ConvertImageSizeByPercent(string pSourceFileFullPath, float pPercent, long pJpegQuality)
        {
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;
            
            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {

                    string targetFileFullPath = string.Empty;
                    int pos = pSourceFileFullPath.LastIndexOf('.');
                    targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                    targetFileFullPath += "_" + Guid.NewGuid().ToString();
                    targetFileFullPath += pSourceFileFullPath.Substring(pos);

                    string extName = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();

                    Size newSize = GetImageNewSizeByPercent(pSourceFileFullPath, pPercent);
                    if (ImageResize(pSourceFileFullPath, targetFileFullPath, newSize, extName, pJpegQuality))
                    {
                        File.Delete(pSourceFileFullPath);
                        File.Move(targetFileFullPath, pSourceFileFullPath);
                    }
                }
                catch (Exception ex)
                {
                    // This message has no ": " separator, unlike the other methods.
                    throw new System.Exception("[Image API Error] ConvertImageSizeByPercent" + ex.Message);
                }
            }
        }

        ///	Rotate images by the degrees.
        /// <summary>
        /// Rotate images by the degrees.
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pDegree">Rotation value. Possible value: 0, 90, 180, 270, 360</param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <exception cref="System.Exception"></exception>
        /// <returns></returns>
        /// <example> This example shows how to use the Rotate() method to rotate an original file.
        /// <code>
        ///		Rotate("C:/original_image.jpg", 90, 95);		//original_image.jpg is rotated by 90˚ clockwise 
        /// </code>
        /// </example>
        public static void Rotate(string pSourceFileFullPath, int pDegree, long pJpegQuality)
        {
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            // The file name is kept only for the not-found message below.
            string sourceFileName = Path.GetFileName(pSourceFileFullPath);
            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    // new Bitmap keeps the source file locked until the bitmap is disposed;
                    // ImageReSave disposes it before deleting and moving the file.
                    Bitmap bmp = new Bitmap(pSourceFileFullPath);
                    RotateFlipType flip = RotateFlipType.RotateNoneFlipNone;

                    if (bmp != null)
                    {
                        // Any degree not listed leaves the flip as RotateNoneFlipNone, so the
                        // image is re-saved without being rotated.
                        switch (pDegree)
                        {
                            case 0:
                            case 360:
                                flip = RotateFlipType.RotateNoneFlipNone;
                                break;
                            case 90:
                                flip = RotateFlipType.Rotate90FlipNone;
                                break;
                            case 180:
                                flip = RotateFlipType.Rotate180FlipNone;
                                break;
                            case 270:
                                flip = RotateFlipType.Rotate270FlipNone;
                                break;
                        }

                        // Rotating by 90 or 270 swaps width and height.
                        bmp.RotateFlip(flip);
                        // The bitmap is passed by ref and disposed inside ImageReSave.
                        ImageReSave(pSourceFileFullPath, ref bmp, pJpegQuality);
                    }
                    else
                        throw new System.Exception(string.Format("[{0}] File Not Found", sourceFileName));
                }
                catch(Exception ex)
                {
                    throw new System.Exception("[Image API Error] Rotate: " + ex.Message);
                }
            }
        }

        ///	Shade image files with specified image file .
        /// <summary>
        /// Shade image files with specified image file .
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pWaterMarkFileFullPath">Path to the watermark image to use.</param>
        /// <param name="pVAlignFrom">Vertical alignment of watermark. ("TOP", "MIDDLE", "BOTTOM")</param>
        /// <param name="pVMargin">offset watermark from the vAlign edge.</param>
        /// <param name="pHAlignFrom">Horizontal alignment of watermark. ("LEFT", "CENTER", "RIGHT")</param>
        /// <param name="pHMargin">Offset watermark from the hAlign edge. </param>
        /// <param name="pTransparency">Watermark image transparency value. 0% - 100%</param>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.   
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <exception cref="System.Exception"></exception>
        /// <returns></returns>
        /// <example> This example shows how to use the SetImageWaterMark() method to create the watermark file.
        /// <code>
        ///		SetImageWaterMark("C:/original_image.jpg", "C:/water_img.png", "BOTTOM", 25, "RIGHT", 25, 70, 95);		//original_image.jpg with water_img.png to create the watermark file
        /// </code>
        /// </example>
        public static void SetImageWaterMark(
            string pSourceFileFullPath,
            string pWaterMarkFileFullPath,
            string pVAlignFrom,
            int pVMargin,
            string pHAlignFrom,
            int pHMargin,
            float pTransparency,
            long pJpegQuality)
        {
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    // 원본 파일 사이즈
                    Size orgSize = GetImageSize(pSourceFileFullPath);

                    // 원본 파일 Image Object 생성
                    Bitmap orgImage = new Bitmap(pSourceFileFullPath);
                    // The watermark file is opened before the null check; a missing file throws
                    // here and is wrapped below.
                    Image waterImage = Image.FromFile(pWaterMarkFileFullPath);


                    Graphics g = Graphics.FromImage(orgImage);
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    
                    if (waterImage != null)
                    {
                        // Redraws the original over itself at (0,0) before the watermark is added.
                        g.DrawImage(orgImage, 0, 0);

                        if (pTransparency > 100f) pTransparency = 100f;

                        // transparency의 역수를 구해서 image의 채도 조절
                        pTransparency = 100f - pTransparency;
                        ImageAttributes imgAttribs = new ImageAttributes();
                        ColorMatrix clrMatrix = new ColorMatrix();
                        // The identity matrix keeps the colours; only Matrix33, the alpha factor,
                        // is changed below.
                        clrMatrix.Matrix00 = clrMatrix.Matrix11 = clrMatrix.Matrix22 = clrMatrix.Matrix44 = 1;
                        clrMatrix.Matrix33 = pTransparency / 100;

                        imgAttribs.SetColorMatrix(clrMatrix);

                        int cvtWidth = waterImage.Width;
                        int cvtHeight = waterImage.Height;

                        // Alignment names are matched without regard to case; any other value,
                        // such as "TOP" or "LEFT", uses the margin as a direct offset from the top
                        // or left edge.
                        pVAlignFrom = pVAlignFrom.ToUpper();
                        pHAlignFrom = pHAlignFrom.ToUpper();

                        // BOTTOM counts the margin up from the bottom edge: a 600 high image, a
                        // 100 high mark and a margin of 25 give y = 600 - 25 - 100 = 475.
                        if (pVAlignFrom == "BOTTOM")
                            pVMargin = orgSize.Height - pVMargin - cvtHeight;
                        else if (pVAlignFrom == "MIDDLE")
                            pVMargin = (orgSize.Height / 2) - (cvtHeight / 2);


                        if (pHAlignFrom == "RIGHT")
                            pHMargin = orgSize.Width - pHMargin - cvtWidth;
                        else if (pHAlignFrom == "CENTER")
                            pHMargin = (orgSize.Width / 2) - (cvtWidth / 2);

                        // The watermark is drawn at its own pixel size; it is not scaled to fit
                        // the image.
                        Rectangle destRect = new Rectangle(pHMargin, pVMargin, cvtWidth, cvtHeight);

                        g.DrawImage(waterImage, destRect, 0, 0, waterImage.Width, waterImage.Height, GraphicsUnit.Pixel, imgAttribs);
                    }

                    g.Dispose();
                    waterImage.Dispose();

                    // ImageReSave disposes orgImage, which also releases its lock on the source
                    // file before the file is replaced.
                    ImageReSave(pSourceFileFullPath, ref orgImage, pJpegQuality);
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] SetImageWaterMark: " + ex.Message);
                }
            }
        }

        ///	Shade image files with text.
        /// <summary>
        /// Shade image files with text.
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pTextWaterMark">Watermark object using the text.</param>
        /// <param name="pVAlignFrom">Vertical alignment of watermark. ("TOP", "MIDDLE", "BOTTOM")</param>
        /// <param name="pVMargin">offset watermark from the vAlign edge.</param>
        /// <param name="pHAlignFrom">Horizontal alignment of watermark. ("LEFT", "CENTER", "RIGHT")</param>
        /// <param name="pHMargin">Offset watermark from the hAlign edge. </param>
        /// <param name="pTransparency">Watermark image transparency value. 0% - 100%</param>
        /// <param name="pDegree">The slope at which the watermak is positioned</param>
        ///   <para>Available Range: 0, 30, 45, 60, 90, 180, 360</para>
        /// <param name="pJpegQuality">When an original file is a jpg, it set the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <exception cref="System.Exception"></exception>
        /// <returns></returns>
        /// <example> This example shows how to use the SetTextWaterMark() method to create the watermark file.
        /// <code>
        ///		SetTextWaterMark("C:/original_image.jpg", new TextWaterMarkVo(), "BOTTOM", 25, "RIGHT", 25, 50, 45, 95);		//original_image.jpg with mark to create the watermark file
        /// </code>
        /// </example>
        public static void SetTextWaterMark(
            string pSourceFileFullPath,
            TextWaterMarkVo pTextWaterMark,
            string pVAlignFrom,
            int pVMargin,
            string pHAlignFrom,
            int pHMargin,
            int pTransparency,
            int pDegree,    // 0 ~ 360
            long pJpegQuality)
        {
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {

                    // 원본 파일 사이즈
                    Size orgSize = GetImageSize(pSourceFileFullPath);

                    // 원본 파일 Image Object 생성
                    Bitmap orgImage = new Bitmap(pSourceFileFullPath);
                    Graphics g = Graphics.FromImage(orgImage);
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    //워터마크로 넣을 문구, 폰트이름, 폰트사이즈, 폰트 color
                    string text = pTextWaterMark.GetWaterMarkText();
                    string fontName = pTextWaterMark.GetFontName();
                    int fontsize = pTextWaterMark.GetFontSize();
                    string fontcolor = pTextWaterMark.GetFontColor();

                    // An empty text skips the drawing, but the image is still re-saved, and a JPEG
                    // is re-encoded at the given quality.
                    if (text.Length > 0)
                    {
                        Font fnt = null;
                        SizeF textSize;
                        textSize = new SizeF();

                        // A font size of 0 or below falls back to 12.
                        if (fontsize <= 0) fontsize = 12;
                        fnt = new Font(fontName, fontsize, FontStyle.Bold);

                        textSize = g.MeasureString(text, fnt);

                        if (pTransparency > 100) pTransparency = 100;
                        // Maps transparency percent to alpha 0–255: 50 gives 255 - 127 = 128,
                        // since the integer division drops the fraction.
                        pTransparency = 255 - ((255 * pTransparency) / 100);

                        int R = 0;
                        int G = 0;
                        int B = 0;
                        // A leading '#' is stripped. Any 7-character string also loses its first
                        // character, whatever it is.
                        if (fontcolor.Length == 7 || fontcolor.IndexOf("#") == 0)
                            fontcolor = fontcolor.Substring(1);
                        // Only a 6-digit hex colour is parsed; anything else leaves the colour
                        // black, and each unparsable pair becomes 0.
                        if (fontcolor.Length == 6)
                        {
                            R = HexToInt(fontcolor.Substring(0, 2), 0);
                            G = HexToInt(fontcolor.Substring(2, 2), 0);
                            B = HexToInt(fontcolor.Substring(4, 2), 0);
                        }

                        SolidBrush brush = new SolidBrush(Color.FromArgb(pTransparency, R, G, B));

                        // Unlike the image watermark, alignment here is compared case-sensitively,
                        // so "bottom" falls through to a direct top offset.
                        if (pVAlignFrom == "BOTTOM")
                            pVMargin = orgSize.Height - pVMargin - (int)textSize.Height;
                        else if (pVAlignFrom == "MIDDLE")
                            pVMargin = (orgSize.Height / 2) - ((int)textSize.Height / 2);


                        if (pHAlignFrom == "RIGHT")
                            pHMargin = orgSize.Width - pHMargin - (int)textSize.Width;
                        else if (pHAlignFrom == "CENTER")
                            pHMargin = (orgSize.Width / 2) - ((int)textSize.Width / 2);


                        StringFormat drawFormat = new StringFormat();
                        drawFormat.Alignment = StringAlignment.Near;

                        // A non-zero degree ignores the alignment and margins; the text is centred
                        // on the image's midpoint and rotated there.
                        if (pDegree != 0)
                        {
                            drawFormat.Alignment = StringAlignment.Center;
                            drawFormat.LineAlignment = StringAlignment.Center;

                            double angle = pDegree;
                            // angle_Q is the number of whole quarter turns, so 135 gives 1 and 45
                            // gives 0.
                            int angle_Q = pDegree / 90;

                            // For 45 plus a whole number of quarter turns, the angle is replaced
                            // by the slope of the image's diagonal. A 400x300 image at 45 gives
                            // atan(300/400) = 36.87 degrees, so the text runs along the diagonal.
                            if (pDegree == 45 || pDegree == 45 + (angle_Q * 90))
                            {
                                if (angle_Q % 2 == 0)
                                {
                                    angle = Math.Atan((double)orgSize.Height / (double)orgSize.Width) * 180 / Math.PI + (angle_Q * 90);
                                }
                                else
                                {
                                    // For odd quarter turns the other diagonal is used: 135 on a
                                    // 400x300 image gives 90 + 90 - 36.87 = 143.13 degrees.
                                    angle = (angle_Q * 90) + 90 - (Math.Atan((double)orgSize.Height / (double)orgSize.Width) * 180 / Math.PI);
                                }
                            }

                            g.SmoothingMode = SmoothingMode.AntiAlias;

                            // The translation comes before the rotation so that the turn happens
                            // around the image centre, not the top-left corner.
                            g.TranslateTransform(orgSize.Width / 2f, orgSize.Height / 2f);
                            g.RotateTransform((float)angle);
                            g.DrawString(text, fnt, brush, new Point(0, 0), drawFormat);
                            // The transform is reset so that later drawing on g is not rotated.
                            g.ResetTransform();
                        }
                        else
                        {
                            // Near alignment puts the top-left corner of the text at the computed
                            // margins.
                            g.DrawString(text, fnt, brush, new PointF((float)pHMargin, (float)pVMargin), drawFormat);
                        }

                        drawFormat.Dispose();
                        brush.Dispose();
                        fnt.Dispose();
                    }

                    g.Dispose();

                    ImageReSave(pSourceFileFullPath, ref orgImage, pJpegQuality);
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] SetTextWaterMark: " + ex.Message);
                }
            }
        }

        ///	Get image size
        /// <summary>
        /// Get the size of the image width and height.
        /// </summary>
        /// <param name="pSourceFileFullPath">Image file path</param>
        /// <exception cref="System.Exception"></exception>
        /// <returns>Image size(width, height) in terms of pixels.</returns>
        /// <example> This example shows how to use the GetImageSize() method to know the image file size.
        /// <code>
        ///		GetImageSize("C:/original_image.jpg");		// return System.Drawing.Size {Width = 480 Height = 480;}
        /// </code>
        /// </example>
        public static Size GetImageSize(string pSourceFileFullPath)
        {
            Size rtn = new Size(0, 0);
            string sourceFileName = Path.GetFileName(pSourceFileFullPath);

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    // The file is checked for existence first so that a clear "File Not Found"
                    // message is given instead of a GDI+ error.
                    if (File.Exists(pSourceFileFullPath))
                    {
                        Bitmap sourceImage = new Bitmap(pSourceFileFullPath);
                        // The bitmap is disposed right after its size is read, so the source file
                        // is not left locked for the callers that replace it next.
                        rtn = sourceImage.Size;
                        sourceImage.Dispose();

                        return rtn;
                    }
                    else
                        throw new System.Exception(string.Format("[{0}] File Not Found", sourceFileName));
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] GetImageSize: " + ex.Message);
                }
            }

            // An extension not in ImageFormatList gives 0x0 instead of an exception.
            return rtn;
        }

        /// <summary>
        /// Crop image and save file with specified suffix
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pSuffix">If it is null or empty, source file will be cropped.
        /// <para>Otherwise, a new file will be created by adding a specified character string behind the source file name</para></param>
        /// <param name="pLeftCrop">Left Crop Length</param>
        /// <param name="pTopCrop">Top Crop Length</param>
        /// <param name="pRightCrop">Right Crop Length</param>
        /// <param name="pBottomCrop">Bottom Crop Length</param>
        /// <param name="pDeleteSourceFile">Determine whether to delete original file or not.
        /// <para>If true, source file will be deleted. If pSuffix is null or empty, source file name will be the same with target file</para></param>
        /// <param name="pJpegQuality">When an original file is a jpg, it sets the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <returns>target file path</returns>
        /// <example> This example shows how to crop image and create the new file
        /// <code>
        ///		MakeCropImage("/home/user/up/filename.jpg", "_large", 50, 50, 50, 50, true, 95);		// savefile -> /home/user/up/filename_large.jpg
        /// </code>
        /// </example>
        public static string MakeCropImage(string pSourceFileFullPath, string pSuffix, int pLeftCrop, int pRightCrop, int pTopCrop, int pBottomCrop, bool pDeleteSourceFile, long pJpegQuality)
        {
            string retFileName = string.Empty;
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    string targetFileFullPath = string.Empty;
                    // This follows the same naming rules as MakeThumbnail: a GUID temporary file
                    // when the result replaces the source, otherwise the suffix is added before
                    // the extension.
                    if (string.IsNullOrEmpty(pSuffix))
                    {
                        int pos = pSourceFileFullPath.LastIndexOf('.');
                        targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                        targetFileFullPath += "_" + Guid.NewGuid().ToString();
                        targetFileFullPath += pSourceFileFullPath.Substring(pos);
                    }
                    else
                    {
                        int pos = pSourceFileFullPath.LastIndexOf('.');
                        targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                        targetFileFullPath += pSuffix;
                        targetFileFullPath += pSourceFileFullPath.Substring(pos);
                    }

                    string extName = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();
                    if (imageResizeFromStartPosition(pSourceFileFullPath, targetFileFullPath, pLeftCrop, pRightCrop, pTopCrop, pBottomCrop, extName, pJpegQuality))
                    {
                        // An empty suffix always deletes the source, because the cropped file is
                        // then renamed over it.
                        if (pDeleteSourceFile || string.IsNullOrEmpty(pSuffix))
                            File.Delete(pSourceFileFullPath);

                        if (string.IsNullOrEmpty(pSuffix))
                        {
                            File.Move(targetFileFullPath, pSourceFileFullPath);
                            retFileName = pSourceFileFullPath;
                        }
                        else
                        {
                            retFileName = targetFileFullPath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] MakeCropImage: " + ex.Message);
                }
            }

            return retFileName;
        }

        /// <summary>
        /// Crop image and save file to target path
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pTargetFileFullPath">Target file full path</param>
        /// <param name="pLeftCrop">Left Crop Length</param>
        /// <param name="pTopCrop">Top Crop Length</param>
        /// <param name="pRightCrop">Right Crop Length</param>
        /// <param name="pBottomCrop">Bottom Crop Length</param>
        /// <param name="pDeleteSourceFile">Determine whether to delete original file or not.
        /// <para>If true, source file will be deleted. If pSuffix is null or empty, source file name will be the same with target file</para></param>
        /// <param name="pJpegQuality">When an original file is a jpg, it sets the image quality.
        /// <para>If the value is under 0 or 100 or over, the image quality is 100</para>
        ///   <para>Available Range: 0 ~ 100</para>
        /// </param>
        /// <returns>target file path</returns>
        /// <example> This example shows how to crop image and save file to target path
        /// <code>
        ///		MakeCropImageEX("/home/user/up/filename.jpg", "/home/user/up/thumbs/filename.jpg", 50, 50, 50, 50, true, 95);		// savefile -> /home/user/up/thumbs/filename.jpg
        /// </code>
        /// </example>
        public static string MakeCropImageEX(string pSourceFileFullPath, string pTargetFileFullPath, int pLeftCrop, int pRightCrop, int pTopCrop, int pBottomCrop, bool pDeleteSourceFile, long pJpegQuality)
        {
            string retFileName = string.Empty;
            if (pJpegQuality <= 0 || pJpegQuality > 100) pJpegQuality = 100;

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                // The output format follows the target's extension, so a crop can also change the
                // format.
                string extName = Path.GetExtension(pTargetFileFullPath).Replace(".", "").ToLower();

                try
                {
                    if (imageResizeFromStartPosition(pSourceFileFullPath, pTargetFileFullPath, pLeftCrop, pRightCrop, pTopCrop, pBottomCrop, extName, pJpegQuality))
                    {
                        if (pDeleteSourceFile)
                            File.Delete(pSourceFileFullPath);

                        retFileName = pTargetFileFullPath;
                    }
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] MakeCropImageEX: " + ex.Message);
                }
            }

            return retFileName;
        }

        /// <summary>
        /// Get all Exif Collection Data from image
        /// </summary>
        /// <param name="pSourceFileFullPath">Original File path.</param>
        /// <returns>ExifTagCollection</returns>
        /// <exception cref="System.Exception"></exception>
        private static ExifTagCollection GetExifCollectionData(string pSourceFileFullPath)
        {
            // Returns null for any extension other than jpg or jpeg, and for names that fail the
            // ImageFormatList check.
            ExifTagCollection tags = null;
            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    string extName = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();
                    if (extName == "jpg" || extName == "jpeg")
                        tags = new ExifTagCollection(pSourceFileFullPath);
                }
                catch (Exception ex)
                {
                    throw new System.Exception("[Image API Error] GetExifCollectionData: " + ex.Message);
                }
            }

            return tags;
        }

        
        /// <summary>
        /// Get all Exif Entity data from image
        /// </summary>
        /// <param name="pSourceFileFullPath">Original File path.</param>
        /// <returns>ExifEntity</returns>
        /// <exception cref="System.Exception"></exception>
        public static ExifEntity GetExifEntityData(string pSourceFileFullPath)
        {
            // Files that are not JPEG get an empty ExifEntity rather than null.
            ExifEntity rtn = new ExifEntity();

            if (CheckImageFormat(Path.GetExtension(pSourceFileFullPath)))
            {
                try
                {
                    string extName = Path.GetExtension(pSourceFileFullPath).Replace(".", "").ToLower();
                    if (extName == "jpg" || extName == "jpeg")
                    {
                        // Every field below reads its tag through the collection's indexer, so how
                        // a tag missing from the photo is handled depends on ExifTagCollection.
                        // Any exception from it is wrapped and ends the whole read.
                        ExifTagCollection tags = new ExifTagCollection(pSourceFileFullPath);

                        rtn.ImageWidth = tags[0x100].Value;
                        rtn.ImageHeight = tags[0x101].Value;
                        // The low numbers such as 0x0000 through 0x001e are GPS tag IDs, looked up
                        // in the same collection as the main IFD tags.
                        rtn.GPSVersionID = tags[0x0000].Value;
                        rtn.GPSAltitudeRef = tags[0x0005].Value;
                        rtn.StripOffsets = tags[0x0111].Value;
                        rtn.RowsPerStrip = tags[0x0116].Value;
                        rtn.StripByteCounts = tags[0x0117].Value;
                        rtn.PixelXDimension = tags[0xA002].Value;
                        rtn.PixelYDimension = tags[0xA003].Value;
                        rtn.BitsPerSample = tags[0x102].Value;
                        rtn.Compression = tags[0x103].Value;
                        rtn.PhotometricInterpretation = tags[0x106].Value;
                        rtn.Orientation = tags[0x112].Value;
                        rtn.SamplesPerPixel = tags[0x115].Value;
                        rtn.PlanarConfiguration = tags[0x11c].Value;
                        rtn.YCbCrSubSampling = tags[0x212].Value;
                        rtn.YCbCrPositioning = tags[0x213].Value;
                        rtn.ResolutionUnit = tags[0x128].Value;
                        rtn.TransferFunction = tags[0x12d].Value;
                        rtn.ColorSpace = tags[0xA001].Value;
                        rtn.ExposureProgram = tags[0x8822].Value;
                        rtn.ISOSpeedRatings = tags[0x8827].Value;
                        rtn.MeteringMode = tags[0x9207].Value;
                        rtn.LightSource = tags[0x9208].Value;
                        rtn.Flash = tags[0x9209].Value;
                        rtn.SubjectArea = tags[0x9214].Value;
                        rtn.FocalPlaneResolutionUnit = tags[0xA210].Value;
                        rtn.SubjectLocation = tags[0xA214].Value;
                        rtn.SensingMethod = tags[0xA217].Value;
                        rtn.CustomRendered = tags[0xA401].Value;
                        rtn.ExposureMode = tags[0xA402].Value;
                        rtn.WhiteBalance = tags[0xA403].Value;
                        rtn.FocalLengthIn35mmFilm = tags[0xA405].Value;
                        rtn.SceneCaptureType = tags[0xA406].Value;
                        rtn.Contrast = tags[0xA408].Value;
                        rtn.Saturation = tags[0xA409].Value;
                        rtn.Sharpness = tags[0xA40A].Value;
                        rtn.SubjectDistanceRange = tags[0xA40C].Value;
                        rtn.GPSDifferential = tags[0x001e].Value;
                        rtn.ShutterSpeedValue = tags[0x9201].Value;
                        rtn.BrightnessValue = tags[0x9203].Value;
                        rtn.ExposureBiasValue = tags[0x9204].Value;
                        rtn.JPEGInterchangeFormat = tags[0x201].Value;
                        rtn.JPEGInterchangeFormatLength = tags[0x202].Value;
                        rtn.XResolution = tags[0x11a].Value;
                        rtn.YResolution = tags[0x11b].Value;
                        rtn.WhitePoint = tags[0x13e].Value;
                        rtn.PrimaryChromaticities = tags[0x13f].Value;
                        rtn.YCbCrCoefficients = tags[0x211].Value;
                        rtn.ReferenceBlackWhite = tags[0x214].Value;
                        rtn.CompressedBitsPerPixel = tags[0x9102].Value;
                        rtn.ExposureTime = tags[0x829a].Value;
                        rtn.FNumber = tags[0x829d].Value;
                        rtn.ApertureValue = tags[0x9202].Value;
                        rtn.MaxApertureValue = tags[0x9205].Value;
                        rtn.SubjectDistance = tags[0x9206].Value;
                        rtn.FocalLength = tags[0x920a].Value;
                        rtn.FlashEnergy = tags[0xA20B].Value;
                        rtn.FocalPlaneXResolution = tags[0xA20E].Value;
                        rtn.FocalPlaneYResolution = tags[0xA20F].Value;
                        rtn.ExposureIndex = tags[0xA215].Value;
                        rtn.DigitalZoomRatio = tags[0xA404].Value;
                        rtn.GainControl = tags[0xA407].Value;
                        rtn.GPSLatitude = tags[0x0002].Value;
                        rtn.GPSLongitude = tags[0x0004].Value;
                        rtn.GPSAltitude = tags[0x0006].Value;
                        rtn.GPSTimeStamp = tags[0x0007].Value;
                        rtn.GPSDOP = tags[0x000b].Value;
                        rtn.GPSSpeed = tags[0x000d].Value;
                        rtn.GPSTrack = tags[0x000f].Value;
                        rtn.GPSImgDirection = tags[0x0011].Value;
                        rtn.GPSDestLatitude = tags[0x0014].Value;
                        rtn.GPSDestLongitude = tags[0x0016].Value;
                        rtn.GPSDestBearing = tags[0x0018].Value;
                        rtn.GPSDestDistance = tags[0x001a].Value;
                        rtn.DateTime = tags[0x132].Value;
                        rtn.ImageDescription = tags[0x10e].Value;
                        rtn.Make = tags[0x10f].Value;
                        rtn.Model = tags[0x110].Value;
                        rtn.Software = tags[0x131].Value;
                        rtn.Artist = tags[0x13b].Value;
                        rtn.Copyright = tags[0x8298].Value;
                        rtn.RelatedSoundFile = tags[0xA004].Value;
                        rtn.DateTimeOriginal = tags[0x9003].Value;
                        rtn.DateTimeDigitized = tags[0x9004].Value;
                        rtn.SubSecTime = tags[0x9290].Value;
                        rtn.SubSecTimeOriginal = tags[0x9291].Value;
                        rtn.SubSecTimeDigitized = tags[0x9292].Value;
                        rtn.ImageUniqueID = tags[0xA420].Value;
                        rtn.SpectralSensitivity = tags[0x8824].Value;
                        rtn.GPSLatitudeRef = tags[0x0001].Value;
                        rtn.GPSLongitudeRef = tags[0x0003].Value;
                        rtn.GPSSatellites = tags[0x0008].Value;
                        rtn.GPSStatus = tags[0x0009].Value;
                        rtn.GPSMeasureMode = tags[0x000a].Value;
                        rtn.GPSSpeedRef = tags[0x000c].Value;
                        rtn.GPSTrackRef = tags[0x000e].Value;
                        rtn.GPSImgDirectionRef = tags[0x0010].Value;
                        rtn.GPSMapDatum = tags[0x0012].Value;
                        rtn.GPSDestLatitudeRef = tags[0x0013].Value;
                        rtn.GPSDestLongitudeRef = tags[0x0015].Value;
                        rtn.GPSDestBearingRef = tags[0x0017].Value;
                        rtn.GPSDestDistanceRef = tags[0x0019].Value;
                        rtn.GPSDateStamp = tags[0x001d].Value;
                        rtn.OECF = tags[0x8828].Value;
                        rtn.SpatialFrequencyResponse = tags[0xA20C].Value;
                        rtn.FileSource = tags[0xa300].Value;
                        rtn.SceneType = tags[0xa301].Value;
                        rtn.CFAPattern = tags[0xA302].Value;
                        rtn.DeviceSettingDescription = tags[0xA40B].Value;
                        rtn.ExifVersion = tags[0x9000].Value;
                        rtn.FlashpixVersion = tags[0xA000].Value;
                        rtn.ComponentsConfiguration = tags[0x9101].Value;
                        rtn.MakerNote = tags[0x927C].Value;
                        rtn.UserComment = tags[0x9286].Value;
                        rtn.GPSProcessingMethod = tags[0x001b].Value;
                        rtn.GPSAreaInformation = tags[0x001c].Value;
                    }
                }
                catch (Exception ex)
                {

                    throw new System.Exception("[Image API Error] GetExifEntityData: " + ex.Message);
                }
            }

            return rtn;
        }

        /// <summary>
        /// Check image format
        /// </summary>
        /// <param name="pFileExt">Image File Extension.</param>
        /// <returns>result</returns>
        /// <exception cref="System.Exception"></exception>
        private static bool CheckImageFormat(string pFileExt)
        {
            bool rtn = false;
            try
            {
                // The extension is compared with the enum member names exactly after lower-casing,
                // so it only matches members whose names are lower case.
                string[] imgEnum = Enum.GetNames(typeof(ImageFormatList));
                // A null extension throws here, and the error comes back wrapped as a
                // CheckImageFormat error.
                pFileExt = pFileExt.ToLower().Replace(".", "");
                if (Array.IndexOf(imgEnum, pFileExt) > -1)//해당 확장자가 ImageFormatList 안에 있는지 체크
                    rtn = true;
            }
            catch (Exception ex)
            {

                throw new System.Exception("[Image API Error] CheckImageFormat: " + ex.Message);
            }

            return rtn;
        }

        /// <summary>
        /// Parses a hex string; returns pDefalutValue for null, empty or unparsable input, so a bad
        /// colour channel becomes 0 rather than throwing.
        /// </summary>
        private static int HexToInt(string pInputValue, int pDefalutValue)
        {
            int rtn = pDefalutValue;

            if (pInputValue != null && pInputValue.Length > 0)
            {
                try
                {
                    // Convert.ToInt32 with base 16 accepts upper- or lower-case digits; "ff" gives
                    // 255.
                    rtn = Convert.ToInt32(pInputValue, 16);
                }
                catch (Exception) { }
                
            }

            return rtn;
        }

        /// <summary>
        /// Image Re-Save
        /// </summary>
        /// <param name="pSourceFileFullPath">Original File path.</param>
        /// <param name="bmp">Image to save over the original file.</param>
        /// <param name="pJpegQuality">ex) 100</param>
        /// <exception cref="System.Exception"></exception>
        private static void ImageReSave(string pSourceFileFullPath, ref Bitmap bmp, long pJpegQuality)
        {
            try
            {
                // The source is reopened only to read its RawFormat and closed at once, so the
                // file is not locked when it is deleted below.
                Image i = Image.FromFile(pSourceFileFullPath);
                ImageFormat format = i.RawFormat;
                i.Dispose();

                // Writes to a GUID-suffixed sibling first and replaces the original only after the
                // save succeeds; "a/pic.jpg" becomes "a/pic_<guid>.jpg", then is moved back to
                // "a/pic.jpg".
                int pos = pSourceFileFullPath.LastIndexOf('.');
                string targetFileFullPath = pSourceFileFullPath.Substring(0, pos);
                targetFileFullPath += "_" + Guid.NewGuid().ToString();
                targetFileFullPath += pSourceFileFullPath.Substring(pos);

                // The JPEG branch is the only one that applies pJpegQuality; every other format is
                // saved with its default encoder settings.
                if (format.Equals(ImageFormat.Jpeg))
                {
                    ImageCodecInfo Info = GetEncoderInfo("image/jpeg");
                    EncoderParameters Params = new EncoderParameters(1);
                    Params.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pJpegQuality);
                    bmp.Save(targetFileFullPath, Info, Params);
                }
                else
                {
                    bmp.Save(targetFileFullPath, format);
                }
                // The bitmap passed in is disposed here, so callers must not use it after this
                // call.
                bmp.Dispose();

                // Delete must come before Move, because File.Move throws when the destination
                // already exists.
                File.Delete(pSourceFileFullPath);
                File.Move(targetFileFullPath, pSourceFileFullPath);
            }
            catch (Exception ex)
            {
                throw new System.Exception("[Image API Error] ImageReSave: " + ex.Message);
            }

        }

        /// <summary>
        /// Get a resized new image size
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pNewWidth">New width size</param>
        /// <param name="pNewHeight">New height size</param>
        /// <param name="pIsSizeOver">If it is true, image size will be bigger than original image.
        /// <para>Otherwise, image size will be smaller than original image</para>
        /// </param>
        /// <returns>System.Drawing.Size</returns>
        /// <exception cref="System.Exception"></exception>
        private static Size GetImageNewSize(string pSourceFileFullPath, int pNewWidth, int pNewHeight, bool pIsSizeOver)
        {
            Size newSize = new Size(0, 0);
            string sourceFileName = Path.GetFileName(pSourceFileFullPath);
            try
            {
                int width, height;
                using (Image sourceImage = Image.FromFile(pSourceFileFullPath))
                {
                    if (sourceImage != null)
                    {
                        width = sourceImage.Size.Width;
                        height = sourceImage.Size.Height;

                        // With both sizes 0 the original dimensions are returned unchanged, which
                        // ConvertImageFormat relies on to re-encode without scaling.
                        if (pNewWidth + pNewHeight == 0)
                        {
                            newSize.Width = width;
                            newSize.Height = height;
                            return newSize;
                        }

                        // When pIsSizeOver is true the image may be enlarged; a zero side is
                        // derived from the other. For a 984x984 source with width 492 and height
                        // 0, height = 984 * (492 / 984) = 492.
                        if (pIsSizeOver)
                        {
                            if (pNewWidth == 0)
                                pNewWidth = (int)(width * (float)(pNewHeight / (height * 1.0)));
                            if (pNewHeight == 0)
                                pNewHeight = (int)(height * (float)(pNewWidth / (width * 1.0)));
                        }
                        else
                        {
                            // When pIsSizeOver is false the result never exceeds the source. A
                            // requested side larger than the source falls back to the source side,
                            // and the missing side is scaled only when the given side is smaller
                            // than the source.
                            if (pNewWidth == 0 || pNewWidth > width) 
                            {
                                // For a 800x600 source with width 0 and height 300, width = 800 *
                                // 300 / 600 = 400. With height 900, larger than 600, width stays
                                // 800.
                                if (pNewWidth == 0 && pNewHeight > 0 && pNewHeight < height)
                                {
                                    pNewWidth = (int)(width * (float)(pNewHeight / (height * 1.0)));
                                }
                                else
                                {
                                    pNewWidth = width;
                                }
                            }
                            // This check sees pNewWidth after the adjustment above, so a width
                            // clamped to the source width leaves the height at the source height
                            // when it was 0.
                            if (pNewHeight == 0 || pNewHeight > height)
                            {
                                if (pNewHeight == 0 && pNewWidth > 0 && pNewWidth < width)
                                {
                                    pNewHeight = (int)(height * (float)(pNewWidth / (width * 1.0)));
                                }
                                else
                                {
                                    pNewHeight = height;
                                }
                            }
                        }

                        newSize.Width = pNewWidth;
                        newSize.Height = pNewHeight;
                    }
                    else
                        throw new System.Exception(string.Format("[{0}] is not image file", sourceFileName));
                }
            }
            catch (FileNotFoundException)
            {
                throw new System.Exception(string.Format("[{0}] File Not Found", sourceFileName));
            }
            catch (Exception ex)
            {
                throw new System.Exception("[Image API Error] GetImageNewSize: " + ex.Message);
            }

            return newSize;
        }

        /// <summary>
        /// Get a resized new image size according to the percents
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pPercent">The percentage to set a new size of image.
        /// <para> ep) 50 = 50% of original image size</para></param>
        /// <returns>System.Drawing.Size</returns>
        /// <exception cref="System.Exception"></exception>
        private static Size GetImageNewSizeByPercent(string pSourceFileFullPath, float pPercent)
        {
            Size newSize = new Size(0, 0);
            string sourceFileName = Path.GetFileName(pSourceFileFullPath);

            // Percentages below 0.1 are raised to 0.1. Very small results still truncate to 0, and
            // ImageResize then skips the save.
            if (pPercent < 0.1)
                pPercent = 0.1f;
            try
            {
                if (File.Exists(pSourceFileFullPath))
                {
                    Bitmap sourceImage = new Bitmap(pSourceFileFullPath);
                    // The cast truncates the result: 50% of 985 gives 492, not 493.
                    newSize.Width = (int)(sourceImage.Size.Width * pPercent / 100);
                    newSize.Height = (int)(sourceImage.Size.Height * pPercent / 100);
                    sourceImage.Dispose();
                }
                else
                    throw new System.Exception(string.Format("[{0}] File Not Found", sourceFileName));
            }
            catch(Exception ex)
            {
                throw new System.Exception("[Image API Error] GetImageNewSizeByPercent: " + ex.Message);
            }

            return newSize;
        }

        /// <summary>
        /// Resize target image to new file.
        /// </summary>
        /// <param name="pSourceFileFullPath">Source file full path.</param>
        /// <param name="pTargetFileFullPath">Target file full path</param>
        /// <param name="pNewSize">New image size</param>
        /// <param name="pConvertFormat">Target file format</param>
        /// <param name="pJpegQuality">Jpeg Image Quality</param>
        /// <returns>Resize result</returns>
        /// <exception cref="System.Exception"></exception>
        private static bool ImageResize(string pSourceFileFullPath, string pTargetFileFullPath, Size pNewSize, string pConvertFormat, long pJpegQuality)
        {
            // Backslashes are normalised to '/' so the directory can be split off at the last '/'.
            // A target with no '/' makes LastIndexOf return -1, and Substring then throws.
            if (!VeltetecUtils.GetNullOrEmpty(pTargetFileFullPath))
                pTargetFileFullPath = pTargetFileFullPath.Replace("\\", "/");

            bool rtn = false;
            string sourceFileName = Path.GetFileName(pSourceFileFullPath);
            // A zero dimension returns false without writing anything; callers treat false as
            // "nothing done" and leave the source in place.
            if (pNewSize.Width == 0 || pNewSize.Height == 0)
                return rtn;

            try
            {
                int pos = pTargetFileFullPath.LastIndexOf("/");
                string targetFileSavePath = pTargetFileFullPath.Substring(0, pos);

                if (!Directory.Exists(targetFileSavePath)) 
                    Directory.CreateDirectory(targetFileSavePath);

                using (Image sourceImage = Image.FromFile(pSourceFileFullPath))
                {
                    if (sourceImage != null)
                    {
                        Bitmap targetImage = null;
                        // The target format is chosen from pConvertFormat, not from the target
                        // file's extension. Any value other than png, bmp or gif is written as
                        // JPEG.
                        if (pConvertFormat.ToLower().Equals("png"))
                        {
                            targetImage = new Bitmap(sourceImage, pNewSize.Width, pNewSize.Height);
                            targetImage.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else if (pConvertFormat.ToLower().Equals("bmp"))
                        {
                            targetImage = new Bitmap(sourceImage, pNewSize.Width, pNewSize.Height);
                            targetImage.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Bmp);
                        }
                        else if (pConvertFormat.ToLower().Equals("gif"))
                        {
                            targetImage = new Bitmap(sourceImage, pNewSize.Width, pNewSize.Height);
                            targetImage.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Gif);
                        }
                        else
                        {
                            string sourceFileExt = Path.GetExtension(pSourceFileFullPath);
                            // A PNG or GIF source being written as JPEG is first drawn onto a
                            // white background, so transparent pixels come out white. This path
                            // uses the default JPEG encoder and ignores pJpegQuality.
                            if (!string.IsNullOrEmpty(sourceFileExt) && (sourceFileExt.ToLower().Equals(".png") || sourceFileExt.ToLower().Equals(".gif")))
                            {
                                targetImage = new Bitmap(pNewSize.Width, pNewSize.Height, PixelFormat.Format32bppArgb);

                                using (Graphics g = Graphics.FromImage(targetImage))
                                {
                                    g.Clear(Color.White);
                                    g.DrawImage(sourceImage, new Rectangle(new Point(), pNewSize), new Rectangle(new Point(), sourceImage.Size), GraphicsUnit.Pixel);
                                }
                                targetImage.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            else
                            {
                                // Only this JPEG path applies the caller's pJpegQuality through
                                // the encoder parameter.
                                targetImage = new Bitmap(sourceImage, pNewSize.Width, pNewSize.Height);
                                ImageCodecInfo Info = GetEncoderInfo("image/jpeg");
                                EncoderParameters Params = new EncoderParameters(1);
                                Params.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pJpegQuality);
                                targetImage.Save(pTargetFileFullPath, Info, Params);
                            }
                        }

                        targetImage.Dispose();
                        rtn = true;
                    }
                    else
                        throw new System.Exception(string.Format("[{0}] is not image file", sourceFileName));
                }
            }
            catch (FileNotFoundException)
            {
                throw new System.Exception(string.Format("[{0}] File not found.", sourceFileName));
            }
            catch (Exception ex)
            {
                throw new System.Exception("[Image API Error] ImageResize: " + ex.Message);
            }

            return rtn;
        }


        /// <summary>
        /// Cuts the given number of pixels from each edge and saves the result. For a 400x300
        /// source with 50 cut from every side, the output is 300x200, taken from (50,50).
        /// </summary>
        private static bool imageResizeFromStartPosition(string pSourceFileFullPath, string pTargetFileFullPath, int pLeftCrop, int pRightCrop, int pTopCrop, int pBottomCrop, string pConvertFormat, long pJpegQuality)
        {
            if (!VeltetecUtils.GetNullOrEmpty(pTargetFileFullPath))
                pTargetFileFullPath = pTargetFileFullPath.Replace("\\", "/");
            bool rtn = false;
            string sourceFileName = Path.GetFileName(pSourceFileFullPath);
            try
            {
                int pos = pTargetFileFullPath.LastIndexOf("/");
                string targetFileSavePath = pTargetFileFullPath.Substring(0, pos);

                if (!Directory.Exists(targetFileSavePath))
                    Directory.CreateDirectory(targetFileSavePath);

                Size rawImgSize = GetImageSize(pSourceFileFullPath);

                int newX = pLeftCrop;    //원본이미지 시작 x좌표
                int newY = pTopCrop;    //원본이미지 시작 y좌표

                // The crop amounts are not checked; if they add up to the full width or height or
                // more, the Bitmap constructor below throws and the error is wrapped.
                int newWidth = rawImgSize.Width - pLeftCrop - pRightCrop;
                int newHeight = rawImgSize.Height - pTopCrop - pBottomCrop;

                using (Image sourceImage = Image.FromFile(pSourceFileFullPath))
                {
                    if (sourceImage != null)
                    {
                        // The source is copied into a plain Bitmap at its own size before
                        // cropping, so the draw below works in pixels of the source.
                        Bitmap bmpOriginal = new Bitmap(sourceImage, rawImgSize.Width, rawImgSize.Height);

                        Bitmap bmpCrop = new Bitmap(newWidth, newHeight);
                        // Drawing at the negative offset shifts the wanted region to the origin of
                        // the smaller bitmap, and everything outside it is clipped.
                        using (System.Drawing.Graphics gCrop = System.Drawing.Graphics.FromImage(bmpCrop)) gCrop.DrawImage(bmpOriginal, -newX, -newY);
                        bmpOriginal.Dispose();
 
                        if (pConvertFormat.ToLower().Equals("png"))
                        {
                            bmpCrop.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else if (pConvertFormat.ToLower().Equals("bmp"))
                        {
                            bmpCrop.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Bmp);
                        }
                        else if (pConvertFormat.ToLower().Equals("gif"))
                        {
                            bmpCrop.Save(pTargetFileFullPath, System.Drawing.Imaging.ImageFormat.Gif);
                        }
                        else
                        {
                            ImageCodecInfo Info = GetEncoderInfo("image/jpeg");
                            EncoderParameters Params = new EncoderParameters(1);
                            Params.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, pJpegQuality);
                            bmpCrop.Save(pTargetFileFullPath, Info, Params);
                        }

                        bmpCrop.Dispose();
                        rtn = true;
                    }
                    else
                        throw new System.Exception(string.Format("[{0}] is not image file", sourceFileName));
                }
            }
            catch (FileNotFoundException)
            {
                throw new System.Exception(string.Format("[{0}] File not found.", sourceFileName));
            }
            catch (Exception ex)
            {
                throw new System.Exception("[Image API Error] imageResizeFromStartPosition: " + ex.Message);
            }

            return rtn;
        }

        /// <summary>
        /// Gets coding information for the appropriate mime type.
        /// </summary>
        /// <param name="pMimeType">Mime type ex) image/jpeg</param>
        /// <returns>ImageCodecInfo</returns>
        private static ImageCodecInfo GetEncoderInfo(string pMimeType)
        {
            // Returns the first installed encoder whose MIME type matches exactly, or null when
            // none matches.
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.MimeType == pMimeType)
                    return encoder;
            }

            return null;
        }
    }
}
