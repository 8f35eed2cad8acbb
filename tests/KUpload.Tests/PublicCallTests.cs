/*
 * Calls the library's entry points directly, without the web host: file encryption and decryption
 * in two AES modes, string encryption, hash extraction and file-signature detection. Each test
 * instance works in its own temporary folder, which Dispose deletes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Com.Obtarix.KUpload;
using Com.Obtarix.KUpload.Util;
using Ionic.Zip;
using Xunit;

namespace KUpload.Tests
{
    /// <summary>The library's public static calls, in-process.</summary>
    public class PublicCallTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "kupload-calls-" + Guid.NewGuid().ToString("N"));

        public PublicCallTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Theory]
        [InlineData("aes128")]
        [InlineData("aes256")]
        public void EncryptFileThenDecryptFileRestoresTheBytes(string mode)
        {
            // These 50 bytes span more than one 16-byte AES block.
            byte[] data = Encoding.UTF8.GetBytes("secret contents of the file, longer than one block");
            string path = Write("plain.bin", data);

            // EncryptFile rewrites the file in place. DecryptFile writes to its fourth argument
            // when one is given, and otherwise back over the source.
            Assert.Equal("[OK]", SELRITIXHandler.EncryptFile(mode, "a key of some length", path));
            Assert.NotEqual(data, File.ReadAllBytes(path));

            string copy = Path.Combine(dir, "copy.bin");
            Assert.Equal("[OK]", SELRITIXHandler.DecryptFile(mode, "a key of some length", path, copy));
            Assert.Equal(data, File.ReadAllBytes(copy));

            Assert.Equal("[OK]", SELRITIXHandler.DecryptFile(mode, "a key of some length", path));
            Assert.Equal(data, File.ReadAllBytes(path));
        }

        [Fact]
        public void DecryptFileWithAWrongKeyFails()
        {
            string path = Write("plain.bin", Encoding.UTF8.GetBytes("some data"));
            SELRITIXHandler.EncryptFile("aes128", "right key", path);

            // A wrong key has to come back as a returned [FAIL] reply, not as an exception.
            Assert.StartsWith("[FAIL]", SELRITIXHandler.DecryptFile("aes128", "wrong key", path));
        }

        [Fact]
        public void EncryptStringRoundTrips()
        {
            // Hangul, slashes and a space check that the round trip keeps non-ASCII and
            // URL-special characters.
            string encrypted = SELRITIXHandler.GetEncryptString("/upload/폴더/file name.txt");
            Assert.NotEqual("/upload/폴더/file name.txt", encrypted);
            Assert.Equal("/upload/폴더/file name.txt", SELRITIXHandler.GetDecryptString(encrypted));
        }

        [Fact]
        public void HashValueExtractGivesTheKnownDigests()
        {
            SELRITIXHandler handler = new SELRITIXHandler();
            // Mode 1 takes no key and gives 32 hex digits. Mode 2 uses the third argument as a key
            // and gives 64 hex digits.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", handler.HashValueExtract(Write("abc.txt", Encoding.ASCII.GetBytes("abc")), "1"));
            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843",
                handler.HashValueExtract(Write("hmac.txt", Encoding.ASCII.GetBytes("what do ya want for nothing?")), "2", "Jefe"));
        }

        [Fact]
        public void FileExtensionDetectorChecksSignatures()
        {
            string png = Path.Combine(dir, "real.png");
            using (Bitmap bmp = new Bitmap(4, 4)) bmp.Save(png, ImageFormat.Png);
            string zip = Path.Combine(dir, "real.zip");
            using (ZipFile file = new ZipFile())
            {
                file.AddEntry("a.txt", "zip entry");
                file.Save(zip);
            }
            string renamed = Path.Combine(dir, "renamed.zip");
            File.Copy(png, renamed);
            string other = Write("data.xyz", new byte[] { 1, 2, 3 });
            string hangul = Write("hangul.txt", Encoding.UTF8.GetBytes("나라의 말씀이 중국과 달라"));
            // A gzip stream of 512 zero bytes, saved under a .tgz name.
            string tgz = Path.Combine(dir, "real.tgz");
            using (var gzip = new System.IO.Compression.GZipStream(File.Create(tgz), System.IO.Compression.CompressionMode.Compress))
                gzip.Write(new byte[512], 0, 512);

            FileExtensionDetector detector = new FileExtensionDetector();
            // 1 means the signature fits the extension. 0 is a PNG renamed to .zip. -1 covers both
            // an unknown extension and a UTF-8 text file.
            Assert.Equal(1, detector.checkFileExtension(png, null));
            Assert.Equal(1, detector.checkFileExtension(zip, null));
            Assert.Equal(1, detector.checkFileExtension(tgz, null));
            Assert.Equal(0, detector.checkFileExtension(renamed, null));
            Assert.Equal(-1, detector.checkFileExtension(other, null));
            Assert.Equal(-1, detector.checkFileExtension(hangul, null));
        }
    }
}
