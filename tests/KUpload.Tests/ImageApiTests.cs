/*
 * Exercises the image routines of ImageApi in-process on small generated files in a per-test
 * temporary folder. Most tests draw a known 40x30 blue picture with a red 10x10 corner, run one
 * operation, and check the result's size, format and a few pixel colours. The geometry of
 * resizing, rotating, cropping and watermark placement can therefore be read from the numbers.
 * Other tests cover EXIF reading from a bundled photo, a file whose format is not in
 * ImageFormatList, and a missing file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.UpFile;
using Com.Obtarix.KUpload.Util.Exif;
using Xunit;

namespace KUpload.Tests
{
    public class ImageApiTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "kupload-img-" + Guid.NewGuid().ToString("N"));

        public ImageApiTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A 40x30 blue image with a 10x10 red square in its top-left corner.</summary>
        private string MakeImage(string name, ImageFormat format)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bmp = new Bitmap(40, 30))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Blue);
                    g.FillRectangle(Brushes.Red, 0, 0, 10, 10);
                }
                bmp.Save(path, format);
            }
            return path;
        }

        private static Color Pixel(string path, int x, int y)
        {
            using (Bitmap bmp = new Bitmap(path))
            {
                return bmp.GetPixel(x, y);
            }
        }

        private static ImageFormat FormatOf(string path)
        {
            using (Image image = Image.FromFile(path))
            {
                return image.RawFormat;
            }
        }

        private static bool IsRed(Color c)
        {
            // The tolerance lets resampled or lossy-saved pixels near the red square still count
            // as red.
            return c.R > 200 && c.G < 60 && c.B < 60;
        }

        [Fact]
        public void MakeThumbnailWritesASmallerCopyBesideTheSource()
        {
            string source = MakeImage("a.jpg", ImageFormat.Jpeg);
            // Width 20 with height 0 keeps the aspect ratio: 40x30 scales by one half to 20x15.
            // The suffix goes before the extension, and the source keeps its size.
            string thumb = ImageApi.MakeThumbnail(source, "_thumb", 20, 0, false, 90);

            Assert.Equal(Path.Combine(dir, "a_thumb.jpg"), thumb);
            Assert.Equal(new Size(20, 15), ImageApi.GetImageSize(thumb));
            Assert.Equal(new Size(40, 30), ImageApi.GetImageSize(source));
        }

        [Fact]
        public void MakeThumbnailWithAnEmptySuffixReplacesTheSourceInPlace()
        {
            string source = MakeImage("r.png", ImageFormat.Png);

            // With an empty suffix the output path equals the source, so the resized image
            // overwrites it.
            Assert.Equal(source, ImageApi.MakeThumbnail(source, "", 20, 0, false, 90));
            Assert.Equal(new Size(20, 15), ImageApi.GetImageSize(source));
        }

        [Fact]
        public void MakeThumbnailExEnlargesIntoTheTargetFormatAndDeletesTheSource()
        {
            string source = MakeImage("b.bmp", ImageFormat.Bmp);
            string target = Path.Combine(dir, "thumbs", "b.png");

            // Going from width 40 to 80 gives 80x60. The target's extension sets the output
            // format, the thumbs folder is created, and with true before the quality argument the
            // source is expected to be gone.
            Assert.Equal(target, ImageApi.MakeThumbnailEX(source, target, 80, 0, true, 90));
            Assert.Equal(new Size(80, 60), ImageApi.GetImageSize(target));
            Assert.Equal(ImageFormat.Png, FormatOf(target));
            Assert.False(File.Exists(source));
        }

        [Fact]
        public void ConvertImageFormatWritesTheNewFormat()
        {
            string source = MakeImage("c.bmp", ImageFormat.Bmp);
            // With null as the second argument the output is still written beside the source, with
            // a png extension. The red corner pixel shows the content came through.
            string converted = ImageApi.ConvertImageFormat(source, null, ImageFormatList.png, false, true, 90);

            Assert.Equal(Path.Combine(dir, "c.png"), converted);
            Assert.Equal(ImageFormat.Png, FormatOf(converted));
            Assert.True(IsRed(Pixel(converted, 2, 2)));
            Assert.False(File.Exists(source));
        }

        [Fact]
        public void ConvertImageSizeResizesInPlace()
        {
            string source = MakeImage("d.png", ImageFormat.Png);
            // 20x10 ignores the aspect ratio, and the percent call then halves both sides to 10x5.
            ImageApi.ConvertImageSize(source, 20, 10, 90);
            Assert.Equal(new Size(20, 10), ImageApi.GetImageSize(source));

            ImageApi.ConvertImageSizeByPercent(source, 50, 90);
            Assert.Equal(new Size(10, 5), ImageApi.GetImageSize(source));
        }

        [Fact]
        public void RotateTurnsTheImageClockwise()
        {
            string source = MakeImage("e.png", ImageFormat.Png);
            // A 90-degree clockwise turn makes 40x30 into 30x40. The red square at x 0-9, y 0-9
            // moves to x 20-29, y 0-9, so (25,5) is red and (5,5) is not.
            ImageApi.Rotate(source, 90, 90);

            Assert.Equal(new Size(30, 40), ImageApi.GetImageSize(source));
            Assert.True(IsRed(Pixel(source, 25, 5)));
            Assert.False(IsRed(Pixel(source, 5, 5)));
        }

        [Fact]
        public void SetImageWaterMarkDrawsTheMarkAtTheBottomRight()
        {
            string source = MakeImage("f.png", ImageFormat.Png);
            string mark = Path.Combine(dir, "mark.png");
            using (Bitmap bmp = new Bitmap(8, 6))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Lime);
                bmp.Save(mark, ImageFormat.Png);
            }

            // The 8x6 mark at the bottom right with zero offsets covers x 32-39 and y 24-29. So
            // (37,27) turns lime, while (20,20) stays blue.
            ImageApi.SetImageWaterMark(source, mark, "BOTTOM", 0, "RIGHT", 0, 0, 100);

            Assert.Equal(Color.Lime.ToArgb(), Pixel(source, 37, 27).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), Pixel(source, 20, 20).ToArgb());
        }

        [Fact]
        public void SetTextWaterMarkDrawsTheTextInItsColour()
        {
            string source = MakeImage("g.png", ImageFormat.Png);
            TextWaterMarkVo mark = new TextWaterMarkVo();
            mark.SetWaterMarkText("MMMM");
            mark.SetFontSize(20);
            mark.SetFontColor("#FFFF00");

            ImageApi.SetTextWaterMark(source, mark, "TOP", 0, "LEFT", 0, 0, 0, 100);

            // The test looks for any exactly yellow pixel instead of a fixed position, so it does
            // not depend on where the font's glyphs fall.
            bool yellow = false;
            using (Bitmap bmp = new Bitmap(source))
            {
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        yellow |= bmp.GetPixel(x, y).ToArgb() == Color.Yellow.ToArgb();
            }
            Assert.True(yellow);
        }

        [Fact]
        public void SetTextWaterMarkWithAFreshSettingLeavesTheImage()
        {
            string source = MakeImage("h.png", ImageFormat.Png);
            // An unconfigured TextWaterMarkVo must leave the red corner and a blue pixel toward
            // the bottom right unchanged, whatever offsets are passed.
            ImageApi.SetTextWaterMark(source, new TextWaterMarkVo(), "BOTTOM", 25, "RIGHT", 25, 50, 45, 95);

            Assert.True(IsRed(Pixel(source, 2, 2)));
            Assert.Equal(Color.Blue.ToArgb(), Pixel(source, 30, 20).ToArgb());
        }

        [Fact]
        public void MakeCropImageCutsEachEdge()
        {
            string source = MakeImage("i.png", ImageFormat.Png);
            // The edges are cut as 5 left, 10 right, 3 top and 4 bottom: 40-5-10=25 by 30-3-4=23.
            // The red square keeps x 0-4 and y 0-6, so (4,6) is red and (5,6) is not.
            string cropped = ImageApi.MakeCropImage(source, "_crop", 5, 10, 3, 4, false, 90);

            Assert.Equal(Path.Combine(dir, "i_crop.png"), cropped);
            Assert.Equal(new Size(25, 23), ImageApi.GetImageSize(cropped));
            Assert.True(IsRed(Pixel(cropped, 4, 6)));
            Assert.False(IsRed(Pixel(cropped, 5, 6)));
        }

        [Fact]
        public void MakeCropImageExSavesToTheTarget()
        {
            string source = MakeImage("j.png", ImageFormat.Png);
            string target = Path.Combine(dir, "crops", "j.bmp");

            // Cutting 10 from the left gives 30x30 and removes the whole red square, so (0,0) is
            // not red. The .bmp target sets the format.
            Assert.Equal(target, ImageApi.MakeCropImageEX(source, target, 10, 0, 0, 0, true, 90));
            Assert.Equal(new Size(30, 30), ImageApi.GetImageSize(target));
            Assert.Equal(ImageFormat.Bmp, FormatOf(target));
            Assert.False(IsRed(Pixel(target, 0, 0)));
            Assert.False(File.Exists(source));
        }

        [Fact]
        public void GetExifEntityDataReadsTheTagsAsText()
        {
            string photo = Path.Combine(dir, "photo.jpg");
            // The photo is copied out of the test output's data folder, so the delete at the end
            // removes only the copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "exif.jpg"), photo);

            ExifEntity exif = ImageApi.GetExifEntityData(photo);

            Assert.Equal("TestMaker", exif.Make);
            Assert.Equal("Model X1", exif.Model);
            Assert.Equal("2024:05:06 07:08:09", exif.DateTimeOriginal);
            Assert.Equal("1/250", exif.ExposureTime);
            Assert.Equal("200", exif.ISOSpeedRatings);
            // the Interop IFD's ids 1 and 2 come after the GPS tags of the same ids
            Assert.Equal("N", exif.GPSLatitudeRef);
            Assert.Equal("37° 30' 15\"", exif.GPSLatitude);
            // the file is not left locked
            File.Delete(photo);
        }

        [Fact]
        public void FormatsOutsideImageFormatListAreLeftAlone()
        {
            string source = Path.Combine(dir, "k.webp");
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });

            // For an extension outside ImageFormatList, with content that is not an image, the
            // calls give empty strings, a 0x0 size and empty EXIF fields. The file is left in
            // place.
            Assert.Equal("", ImageApi.MakeThumbnail(source, "_t", 10, 10, true, 90));
            Assert.Equal("", ImageApi.ConvertImageFormat(source, null, ImageFormatList.png, false, true, 90));
            Assert.Equal("", ImageApi.MakeCropImage(source, "_c", 1, 1, 1, 1, true, 90));
            Assert.Equal(new Size(0, 0), ImageApi.GetImageSize(source));
            Assert.Equal("", ImageApi.GetExifEntityData(source).Make);
            Assert.True(File.Exists(source));
        }

        [Fact]
        public void MissingFileIsReportedAsNotFound()
        {
            // Assert.Throws requires exactly Exception, not a subclass. The bracket before
            // none.png shows the message names the file without its folder.
            Exception e = Assert.Throws<Exception>(() => ImageApi.GetImageSize(Path.Combine(dir, "none.png")));
            Assert.Contains("[none.png] File Not Found", e.Message);
        }
    }
}
