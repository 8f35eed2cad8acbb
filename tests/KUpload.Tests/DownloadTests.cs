/*
 * Drives the download-side commands of the handlers over HTTP through the shared host fixture and
 * checks their exact replies. Each test puts its own randomly named files under host.Uploads and
 * sends a query whose kc picks the command. The expected reply is either the raw <SELRITIX>
 * envelope or the text that Reply.Decode gives back. Requests through events.ashx add a t value
 * that selects the site handler's behaviour for that test, such as refusing .exe files or
 * supplying streams.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Com.Obtarix.KUpload.Util;
using Ionic.Zip;
using Xunit;

namespace KUpload.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one HostFixture instance and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection("host")]
    public class DownloadTests
    {
        private readonly HostFixture host;

        public DownloadTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>Puts a file under the download root and answers its name.</summary>
        private string PutFile(string extension, string text)
        {
            // The first 8 of the 32 hex digits of a new Guid give a name that is unlikely to
            // collide with other tests' files in the shared folder.
            string name = Guid.NewGuid().ToString("N").Substring(0, 8) + extension;
            File.WriteAllText(Path.Combine(host.Uploads, name), text);
            return name;
        }

        private string ServerPath(string name)
        {
            return Path.Combine(host.Uploads, name);
        }

        /// <summary>
        /// Server paths contain directory separators, so they are percent-encoded before going into
        /// a k26 or k30 query value.
        /// </summary>
        private static string Q(string value)
        {
            return Uri.EscapeDataString(value);
        }

        private static string[] ZipEntries(byte[] zip)
        {
            using (ZipFile file = ZipFile.Read(new MemoryStream(zip)))
            {
                // Entries are sorted by name and read fully into memory, so the check does not
                // depend on the order the server wrote them; each entry becomes "name=content",
                // such as "one.txt=first".
                return file.Entries.OrderBy(e => e.FileName).Select(e =>
                {
                    MemoryStream content = new MemoryStream();
                    e.Extract(content);
                    return e.FileName + "=" + Encoding.UTF8.GetString(content.ToArray());
                }).ToArray();
            }
        }

        [Fact]
        public void PrepareAnswersServerPathAndSize()
        {
            string name = PutFile(".txt", "0123456789");
            // "0123456789" is 10 bytes, so the reply is the full server path, then '\v', then
            // "10".
            Assert.Equal("[OK]" + ServerPath(name) + StaticVariables.strVertical + "10", Reply.Decode(host.Get("handler.ashx?kc=c10&k30=/" + name + "&k31=" + name)));
        }

        [Fact]
        public void PrepareOfAMissingFileFailsWith017()
        {
            Assert.Equal("[FAIL]017|File to download does not exist", Reply.Decode(host.Get("handler.ashx?kc=c10&k30=/missing.txt&k31=missing.txt")));
        }

        [Fact]
        public void PrepareOfARefusedExtensionFailsWith024()
        {
            string name = PutFile(".exe", "MZ");
            // The expected text is the handler's exact message, with no space after the extension.
            Assert.Equal("[FAIL]024|exeis not allowed file extension", Reply.Decode(host.Get("events.ashx?t=noexe&kc=c10&k30=/" + name + "&k31=" + name)));
        }

        [Fact]
        public void ZipPreparedByC10IsSentByC11AndRemovedByC12()
        {
            string guid = Guid.NewGuid().ToString("N");
            string a = PutFile(".txt", "first"), b = PutFile(".txt", "second");
            string files = "&k30=/" + a + "&k30=/" + b + "&k31=one.txt&k31=two.txt&k12=" + guid;

            // k05=1 on c10 builds the zip on disk under raonktemp/<guid>/<guid>.zip instead of
            // sending it.
            Assert.StartsWith("[OK]", Reply.Decode(host.Get("handler.ashx?kc=c10&k05=1" + files)));
            string zip = Path.Combine(host.Uploads, "raonktemp", guid, guid + ".zip");
            Assert.True(File.Exists(zip));

            // k05=2 on c11 sends the zip that was prepared for this guid.
            byte[] sent = host.Client.GetByteArrayAsync(host.BaseUrl + "handler.ashx?kc=c11&k05=2&k12=" + guid).Result;
            Assert.Equal(new[] { "one.txt=first", "two.txt=second" }, ZipEntries(sent));

            string paths = "&k26=" + Q(ServerPath(a)) + "&k26=" + Q(ServerPath(b));
            // c12 with k05=1 removes the guid's temp folder; the k26 values name the two original
            // files.
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("handler.ashx?kc=c12&k05=1&k12=" + guid + paths));
            Assert.False(Directory.Exists(Path.GetDirectoryName(zip)));
        }

        [Fact]
        public void DownloadSendsTheFileWithItsNameAndType()
        {
            string name = PutFile(".txt", "download me");
            HttpResponseMessage response = host.Fetch("handler.ashx?kc=c11&k26=" + Q(ServerPath(name)) + "&k31=report.txt");

            Assert.Equal("download me", response.Content.ReadAsStringAsync().Result);
            Assert.Equal("attachment; filename=\"report.txt\"", string.Join(",", response.Content.Headers.GetValues("Content-Disposition")));
            Assert.Equal("text/plain", response.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void RangeRequestAnswersThePartWith206()
        {
            string name = PutFile(".txt", "0123456789abcdefghij");
            // A byte range is inclusive, so bytes=10-14 returns 5 bytes, "abcde", of the 20-byte
            // text with status 206 and a total of 20 in Content-Range.
            HttpResponseMessage response = host.Fetch("handler.ashx?kc=c11&k26=" + Q(ServerPath(name)) + "&k31=" + name, "Range", "bytes=10-14");

            Assert.Equal((HttpStatusCode)206, response.StatusCode);
            Assert.Equal("abcde", response.Content.ReadAsStringAsync().Result);
            Assert.Equal("bytes 10-14/20", response.Content.Headers.GetValues("Content-Range").Single());
        }

        [Fact]
        public void SeveralFilesAreStreamedAsOneZip()
        {
            string a = PutFile(".txt", "alpha"), b = PutFile(".txt", "beta");
            // Two k26 paths with k05=0 make c11 stream one zip whose entries take the k31 names in
            // order.
            string url = "handler.ashx?kc=c11&k05=0&k26=" + Q(ServerPath(a)) + "&k26=" + Q(ServerPath(b)) + "&k31=a.txt&k31=b.txt";

            Assert.Equal(new[] { "a.txt=alpha", "b.txt=beta" }, ZipEntries(host.Client.GetByteArrayAsync(host.BaseUrl + url).Result));
        }

        [Fact]
        public void IntegratedDownloadSendsTheFileInOneRequest()
        {
            string name = PutFile(".txt", "all in one");
            HttpResponseMessage response = host.Fetch("handler.ashx?kc=c11&k100=1&k30=/" + name + "&k31=" + name);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("all in one", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void IntegratedDownloadZipsTheStreamsOfTheBeforeHandler()
        {
            string guid = Guid.NewGuid().ToString("N");
            // The content comes from streams set by the before handler, so k30 holds only "a" and
            // "b"; the zip is then read from disk rather than from the response.
            host.Fetch("events.ashx?t=streams&kc=c11&k100=1&k05=1&k12=" + guid + "&k30=a&k30=b&k31=one.txt&k31=two.txt");

            string zip = Path.Combine(host.Uploads, "raonktemp", guid, guid + ".zip");
            Assert.Equal(new[] { "one.txt=1", "two.txt=2" }, ZipEntries(File.ReadAllBytes(zip)));
        }

        [Fact]
        public void EndFiresTheAfterDownloadEvent()
        {
            // The after-download handler answers with its own 903 error naming the file, which
            // shows it ran for c12.
            Assert.Equal("[FAIL]903|seen x.txt", Reply.Decode(host.Get("events.ashx?t=afterdownload&kc=c12&k26=/x.txt&k31=x.txt")));
        }

        [Fact]
        public void OpenSendsTextInlineWithItsCharsetAndViewerStatusAnswersOnce()
        {
            string guid = Guid.NewGuid().ToString("N");
            string name = PutFile(".txt", "한글 text");
            // The text mixes Hangul and ASCII, so it only reads back correctly if the utf-8
            // charset is honoured.
            HttpResponseMessage response = host.Fetch("handler.ashx?kc=c14&k26=" + Q(ServerPath(name)) + "&k31=" + name + "&k12=" + guid);

            Assert.Equal("한글 text", response.Content.ReadAsStringAsync().Result);
            Assert.StartsWith("inline;", string.Join(",", response.Content.Headers.GetValues("Content-Disposition")));
            Assert.Equal("utf-8", response.Content.Headers.ContentType.CharSet);

            // The status for this guid answers [OK] once and an empty envelope afterwards, so the
            // first read consumes it.
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("handler.ashx?kc=c16&k12=" + guid));
            Assert.Equal("<SELRITIX></SELRITIX>", host.Get("handler.ashx?kc=c16&k12=" + guid));
        }

        [Fact]
        public void DownloadStatusReportsTheEndOfAnHtml5Download()
        {
            string guid = Guid.NewGuid().ToString("N");
            string name = PutFile(".txt", "twelve bytes");
            // The body is read to its end before c15 is asked, so the download has finished first;
            // "twelve bytes" is 12 bytes, hence the 12 in the reply.
            host.Fetch("handler.ashx?kc=c11&k26=" + Q(ServerPath(name)) + "&k31=" + name + "&k12=" + guid, "Origin", host.BaseUrl.TrimEnd('/')).Content.ReadAsByteArrayAsync().Wait();

            Assert.Equal("[OK]E|12", Reply.Decode(host.GetFromPage("handler.ashx?kc=c15&k12=" + guid)));
        }

        [Fact]
        public void FileSizesAnswerEachFile()
        {
            string a = PutFile(".txt", "123"), b = PutFile(".txt", "12345");
            // Sizes are joined by '\f' in the order of the k30 values: "123" and "12345" give 3
            // and 5.
            Assert.Equal("[OK]3" + StaticVariables.strFormfeed + "5", Reply.Decode(host.Get("handler.ashx?kc=c22&k30=" + Q(ServerPath(a)) + "&k30=" + Q(ServerPath(b)))));
        }

        [Fact]
        public void FileSizesKeepTheirPlacesAfterAMissingFile()
        {
            string b = PutFile(".txt", "12345");
            // The missing first file leaves an empty slot before the '\f', so the 5 keeps its
            // second place.
            Assert.Equal("[OK]" + StaticVariables.strFormfeed + "5", Reply.Decode(host.Get("events.ashx?t=noexternal&kc=c22&k30=" + Q(ServerPath("missing.txt")) + "&k30=" + Q(ServerPath(b)))));
        }

        [Fact]
        public void FileSizeOutsideTheAllowedFolderFailsWith026()
        {
            Assert.Equal("[FAIL]026|It is not a downloadable / openable path.", Reply.Decode(host.Get("events.ashx?t=allowed&kc=c22&k30=" + Q(ServerPath(PutFile(".txt", "123"))))));
        }

        [Fact]
        public void FileSizesOfNoFoundFileAnswerAnEmptyOk()
        {
            // With no size to report, the reply is the bare envelope, so it is compared raw rather
            // than through Reply.Decode.
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("handler.ashx?kc=c22&k30=" + Q(ServerPath("missing.txt"))));
        }

        [Fact]
        public void FilesInAFolderAnswerNamePathAndSize()
        {
            string folder = Path.Combine(host.Uploads, "listed" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "only.txt"), "1234");

            // One entry is the file name, the full path and the size joined by '\v'; "1234" is 4
            // bytes.
            string expected = "[OK]only.txt" + StaticVariables.strVertical + Path.Combine(folder, "only.txt") + StaticVariables.strVertical + "4";
            Assert.Equal(expected, Reply.Decode(host.Get("handler.ashx?kc=c25&k45=" + Q(folder))));
        }

        [Fact]
        public void EmptyStatusAndEmptyFolderAnswerAnEmptyOk()
        {
            // An unknown guid for c15 and an empty folder for c25 both give the bare envelope.
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.GetFromPage("handler.ashx?kc=c15&k12=" + Guid.NewGuid().ToString("N")));

            string folder = Path.Combine(host.Uploads, "empty" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("handler.ashx?kc=c25&k45=" + Q(folder)));
        }

        [Fact]
        public void BeforeDownloadCustomErrorRefusesTheDownload()
        {
            string name = PutFile(".txt", "x");
            Assert.Equal("[FAIL]902|download refused by the site", Reply.Decode(host.Get("events.ashx?t=refusedownload&kc=c10&k30=/" + name + "&k31=" + name)));
        }

        [Fact]
        public void ExecuteDownloadStreamIsSentInsteadOfTheFile()
        {
            // k26 names a file that does not exist, so the body can only have come from the site's
            // stream.
            Assert.Equal("bytes from the site", host.Client.GetStringAsync(host.BaseUrl + "events.ashx?t=stream&kc=c11&k26=/none.txt&k31=s.txt").Result);
        }

        [Fact]
        public void ViewerFormThenPageWhoseAddressOpensTheFile()
        {
            string name = PutFile(".txt", "shown in the viewer");
            // Reply.Pack gathers all the viewer parameters into the single k00 value.
            string packed = Reply.Pack("kc", "c14", "k01", "0", "k34", "close.png", "k31", name, "k26", ServerPath(name), "k12", Guid.NewGuid().ToString("N"), "k38", host.BaseUrl + "handler.ashx");

            string form = host.Get("viewer.ashx?k00=" + packed);
            Match field = Regex.Match(form, "<input type='hidden' name='k00' value=\"([^\"]+)\"");
            Assert.Contains("action=\"/viewer.ashx\"", form);
            Assert.True(field.Success, form);

            // The hidden field's value arrives HTML-encoded, so it is decoded before it is posted
            // back with vc=1.
            string page = host.Post("viewer.ashx", new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("k00", WebUtility.HtmlDecode(field.Groups[1].Value)), new System.Collections.Generic.KeyValuePair<string, string>("vc", "1") }));
            Match address = Regex.Match(page, "raonkuploadAjaxText\\(\"([^\"]+)\"");
            Assert.True(address.Success, page);

            // Regex.Unescape removes the backslash escapes of the script's string literal, leaving
            // the address that serves the file.
            string url = Regex.Unescape(address.Groups[1].Value);
            Assert.Equal("shown in the viewer", host.Client.GetStringAsync(url).Result);
        }
    }
}
