/*
 * xUnit tests drive a shared HostFixture's upload endpoints and check both the decoded replies and
 * the files left in host.Uploads. A classic upload is prepared with kc=c01, sent in chunks with
 * c02, and finished with c03 or cancelled with c07. Other tests cover a one-request c02 upload,
 * empty folders and files (c04, c05), resuming, and naming rules. The events.ashx page, selected
 * by its t value, exercises site hooks that refuse, move or answer. Replies read as "[OK]…" or
 * "[FAIL]code|message".
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Com.Obtarix.KUpload.Util;
using Xunit;

namespace KUpload.Tests
{
    /// <summary>
    /// Tests in the "host" collection don't run in parallel with each other, and every test makes
    /// fresh guids and names so their files in the shared host.Uploads folder don't collide.
    /// </summary>
    [Collection("host")]
    public class UploadTests
    {
        private readonly HostFixture host;

        public UploadTests(HostFixture host)
        {
            this.host = host;
        }

        private static byte[] RandomBytes(int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length makes the bytes repeatable: any two calls with the same
            // length return identical data.
            new Random(length).NextBytes(data);
            return data;
        }

        private static string NewName(string extension)
        {
            // The name is the first 8 hex characters of a new guid plus the extension; an empty
            // extension gives a bare name for folders or for adding one's own extension.
            return Guid.NewGuid().ToString("N").Substring(0, 8) + extension;
        }

        private static string Url(string page)
        {
            // Keeps the page ready for more parameters: "handler.ashx" becomes "handler.ashx?",
            // while "events.ashx?t=move&" is left as it is.
            return page.EndsWith("&") ? page : page + "?";
        }

        private string Prepare(string page, string guid, string name, string more)
        {
            // The fixed k13=5000 explains the 5000-byte files the tests check later; `more`
            // appends parameters such as k17, and the reply comes back already decoded.
            return Reply.Decode(host.Get(Url(page) + "kc=c01&k12=" + guid + "&k13=5000&k14=" + name + more));
        }

        private string Chunk(string guid, byte[] data, int offset)
        {
            // The reply is returned undecoded, which is why callers compare it against the whole
            // "<SELRITIX>[OK]</SELRITIX>" string; k20 carries the byte offset.
            return host.PostMultipart("handler.ashx", data, "kc", "c02", "k12", guid, "k20", offset.ToString());
        }

        [Fact]
        public void ClassicUploadWritesChunksAtTheirOffsets()
        {
            string guid = Guid.NewGuid().ToString("N");
            string name = NewName(".bin");
            string target = Path.Combine(host.Uploads, name);
            byte[] data = RandomBytes(5000);

            // An empty k17 puts the target directly in host.Uploads, and the reply starts with
            // that path followed by strVertical.
            Assert.StartsWith("[OK]" + target + StaticVariables.strVertical, Prepare("handler.ashx", guid, name, "&k17="));
            // the second chunk first: each lands at its own offset
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", Chunk(guid, data.Skip(3000).ToArray(), 3000));
            // The two chunks cover bytes 3000–4999 and 0–2999, together the 5000 bytes declared in
            // k13.
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", Chunk(guid, data.Take(3000).ToArray(), 0));

            // The finish reply is "[OK]" + name + ":" + target + strFormfeed, after which the file
            // must equal the original data.
            Assert.Equal("[OK]" + name + ":" + target + StaticVariables.strFormfeed, Reply.Decode(host.Get("handler.ashx?kc=c03&k12=" + guid)));
            Assert.Equal(data, File.ReadAllBytes(target));
        }

        [Fact]
        public void ChunkForUnpreparedGuidFailsWith029()
        {
            // A guid that was never prepared has no temp file, so the chunk fails with 029.
            Assert.Equal("[FAIL]029|Not found temp file on server", Reply.Decode(Chunk(Guid.NewGuid().ToString("N"), RandomBytes(10), 0)));
        }

        [Fact]
        public void WithoutK17TheFileGoesIntoTheTempFolder()
        {
            string name = NewName(".bin");
            // Leaving out k17 entirely, rather than sending it empty, puts the target under the
            // raonktemp folder.
            Assert.StartsWith("[OK]" + Path.Combine(host.Uploads, "raonktemp", name) + StaticVariables.strVertical, Prepare("handler.ashx", Guid.NewGuid().ToString("N"), name, ""));
        }

        [Fact]
        public void PathLeavingTheUploadRootFailsWith006()
        {
            // A k17 of "../outside" would leave the upload root and is refused with 006.
            Assert.Equal("[FAIL]006|Invalid path value exists in upload path", Prepare("handler.ashx", Guid.NewGuid().ToString("N"), NewName(".bin"), "&k17=../outside"));
        }

        private static string Digest(byte[] data)
        {
            // The key is the ASCII bytes of the first 11 characters of strServerVersion; the
            // result is the lowercase hex HMAC-SHA256 of the data, sent as k25.
            HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(StaticVariables.strServerVersion.Substring(0, 11)));
            return string.Concat(hmac.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void IntegratedUploadStoresTheWholeFileInOneRequest()
        {
            string name = NewName(".bin");
            byte[] data = RandomBytes(7000);
            // With k100=1 a single post carries the data, guid, name, k17 and k25 digest, so no
            // c01 preparation happens first.
            string reply = host.PostMultipart("handler.ashx", data, "kc", "c02", "k100", "1", "k12", Guid.NewGuid().ToString("N"), "k14", name, "k17", "", "k03", "1", "k25", Digest(data));

            Assert.Equal("[OK]" + name + ":" + Path.Combine(host.Uploads, name) + StaticVariables.strFormfeed, Reply.Decode(reply));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(host.Uploads, name)));
        }

        [Fact]
        public void IntegratedUploadWithWrongDigestFailsWith014()
        {
            string name = NewName(".bin");
            // A digest of one zero byte doesn't match the 100 random bytes sent, so the upload
            // fails with 014 and no file is written.
            string reply = host.PostMultipart("handler.ashx", RandomBytes(100), "kc", "c02", "k100", "1", "k12", Guid.NewGuid().ToString("N"), "k14", name, "k17", "", "k03", "1", "k25", Digest(new byte[1]));

            Assert.StartsWith("[FAIL]014|", Reply.Decode(reply));
            Assert.False(File.Exists(Path.Combine(host.Uploads, name)));
        }

        [Fact]
        public void RefusedIntegratedUploadLeavesTheFileOfThatName()
        {
            string name = NewName(".exe");
            // A file of the same name is written first to check that a refusal doesn't overwrite
            // it.
            File.WriteAllText(Path.Combine(host.Uploads, name), "kept");
            string reply = host.PostMultipart("events.ashx?t=noexe", RandomBytes(10), "kc", "c02", "k100", "1", "k12", Guid.NewGuid().ToString("N"), "k14", name, "k17", "");

            Assert.StartsWith("[FAIL]024|", Reply.Decode(reply));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(host.Uploads, name)));
        }

        [Fact]
        public void EmptyFolderAppearsUnderK17AndK18()
        {
            string name = NewName("");
            // The folder lands at k17 joined with k18 and then the name, here Uploads/a/b/c/name.
            Assert.StartsWith("[OK]" + name + ":", Reply.Decode(host.Get("handler.ashx?kc=c04&k14=" + name + "&k17=a/b&k18=c")));
            Assert.True(Directory.Exists(Path.Combine(host.Uploads, "a", "b", "c", name)));
        }

        [Fact]
        public void EmptyFileAppearsUnderK17AndK18()
        {
            string name = NewName(".txt");
            Assert.StartsWith("[OK]" + name + ":", Reply.Decode(host.Get("handler.ashx?kc=c05&k14=" + name + "&k17=a/b&k18=c")));
            // Like c04, c05 builds the path from k17 and k18, but it creates a zero-length file.
            Assert.Equal(0, new FileInfo(Path.Combine(host.Uploads, "a", "b", "c", name)).Length);
        }

        [Fact]
        public void OnlyTheAllowedFolderTakesUploads()
        {
            Assert.StartsWith("[OK]", Reply.Decode(host.Get("events.ashx?t=allowed&kc=c05&k14=" + NewName(".txt") + "&k17=allowed")));
            // "allowed2" starts with "allowed" yet is refused with 025, so only the exact folder
            // passes.
            Assert.Equal("[FAIL]025|This is not an uploadable path.", Reply.Decode(host.Get("events.ashx?t=allowed&kc=c05&k14=" + NewName(".txt") + "&k17=allowed2")));
        }

        [Fact]
        public void ExpiredRequestStampIsRefusedWith401()
        {
            // GetFromPage sends a krv stamp that is long past, so validation fails with 401.
            Assert.Equal("[FAIL]401|Upload request validation failed", Reply.Decode(host.GetFromPage("handler.ashx?kc=c05&k14=" + NewName(".txt") + "&k17=&krv=20200101000000")));
        }

        [Fact]
        public void DeleteRemovesTheCancelledUpload()
        {
            string guid = Guid.NewGuid().ToString("N");
            string name = NewName(".bin");
            Prepare("handler.ashx", guid, name, "&k17=");
            // One chunk gives the delete both a written target and a temp folder for this guid to
            // remove.
            Chunk(guid, RandomBytes(3000), 0);

            // The c07 reply is checked undecoded, wrapped like a chunk reply.
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("handler.ashx?kc=c07&k12=" + guid));
            Assert.False(File.Exists(Path.Combine(host.Uploads, name)));
            Assert.False(Directory.Exists(Path.Combine(host.Uploads, "raonktemp", guid)));
        }

        private string Resume(string page, string guid, string name)
        {
            // The parameters are packed into k00 by Reply.Pack instead of being sent one by one,
            // and include the k05 and k11 flags.
            return Reply.Decode(host.Get(Url(page) + "kc=c01&k00=" + Reply.Pack("k12", guid, "k05", "1", "k11", "1", "k13", "5000", "k14", name, "k17", "")));
        }

        [Fact]
        public void ResumeKeepsTheAllocatedFile()
        {
            string guid = Guid.NewGuid().ToString("N");
            string name = NewName(".bin");
            string target = Path.Combine(host.Uploads, name);
            byte[] chunk = RandomBytes(3000);
            Prepare("handler.ashx", guid, name, "&k17=");
            Chunk(guid, chunk, 0);

            // The resume reply is target, strVertical, "5000", strVertical, "-", and the chunk
            // already written stays in the first 3000 bytes.
            Assert.Equal("[OK]" + target + StaticVariables.strVertical + "5000" + StaticVariables.strVertical + "-", Resume("handler.ashx", guid, name));
            Assert.Equal(chunk, File.ReadAllBytes(target).Take(3000).ToArray());
        }

        [Fact]
        public void ResumeHandlerThatClearsTheFlagStartsOver()
        {
            string guid = Guid.NewGuid().ToString("N");
            string name = NewName(".bin");
            string target = Path.Combine(host.Uploads, name);
            Prepare("handler.ashx", guid, name, "&k17=");
            Chunk(guid, RandomBytes(3000), 0);

            // With t=restart the middle field is "0" and every byte is zero, so the chunk written
            // before was discarded.
            Assert.Equal("[OK]" + target + StaticVariables.strVertical + "0" + StaticVariables.strVertical + "-", Resume("events.ashx?t=restart&", guid, name));
            Assert.All(File.ReadAllBytes(target), b => Assert.Equal(0, b));
        }

        [Fact]
        public void BeforeUploadCustomErrorRefusesTheUpload()
        {
            string name = NewName(".bin");
            // The site hook's own code and message come back unchanged, and no file is allocated.
            Assert.Equal("[FAIL]901|refused by the site", Prepare("events.ashx?t=refuse&", Guid.NewGuid().ToString("N"), name, "&k17="));
            Assert.False(File.Exists(Path.Combine(host.Uploads, name)));
        }

        [Fact]
        public void BeforeUploadNewLocationPutsTheFileThere()
        {
            string name = NewName(".bin");
            string target = Path.Combine(host.Uploads, "moved", name);
            Assert.StartsWith("[OK]" + target + StaticVariables.strVertical, Prepare("events.ashx?t=move&", Guid.NewGuid().ToString("N"), name, "&k17="));
            // The moved target already has its 5000 bytes from k13 even though no chunk was sent.
            Assert.Equal(5000, new FileInfo(target).Length);
        }

        [Fact]
        public void AfterUploadResponseCustomValueComesBackInTheEndReply()
        {
            string guid = Guid.NewGuid().ToString("N");
            Prepare("handler.ashx", guid, NewName(".bin"), "&k17=");
            // c03 is called with no chunks sent; the site's value follows strFormfeed at the end
            // of the reply.
            Assert.EndsWith(StaticVariables.strFormfeed + "from the site", Reply.Decode(host.Get("events.ashx?t=answer&kc=c03&k12=" + guid)));
        }

        [Fact]
        public void GuidRuleNamesTheFileAfterTheGuid()
        {
            string guid = Guid.NewGuid().ToString("N");
            // k15=GUID keeps the sent name's extension but replaces the rest with the guid:
            // "picture.png" becomes guid + ".png".
            Assert.StartsWith("[OK]" + Path.Combine(host.Uploads, guid + ".png") + StaticVariables.strVertical, Prepare("handler.ashx", guid, "picture.png", "&k17=&k15=GUID"));
        }

        [Fact]
        public void NumberingRuleGivesATakenNameANumber()
        {
            string name = NewName("");
            Prepare("handler.ashx", Guid.NewGuid().ToString("N"), name + ".txt", "&k17=");
            // The first prepare takes name.txt, so the second one, with k16=i, gets "name
            // (1).txt".
            Assert.StartsWith("[OK]" + Path.Combine(host.Uploads, name + " (1).txt") + StaticVariables.strVertical, Prepare("handler.ashx", Guid.NewGuid().ToString("N"), name + ".txt", "&k17=&k16=i"));
        }
    }
}
