using System;
using System.IO;
using System.Linq;
using Xunit;

namespace KUpload.Tests
{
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
            new Random(length).NextBytes(data);
            return data;
        }

        [Fact]
        public void ClassicUploadWritesChunksAtTheirOffsets()
        {
            string guid = Guid.NewGuid().ToString("N");
            byte[] data = RandomBytes(5000);

            string prepared = Reply.Decode(host.Get("handler.ashx?kc=c01&k12=" + guid + "&k13=5000&k14=classic.bin&k17="));
            Assert.StartsWith("[OK]" + Path.Combine(host.Uploads, "classic.bin"), prepared);

            // the second chunk first: each lands at its own offset
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.PostMultipart("handler.ashx", data.Skip(3000).ToArray(), "kc", "c02", "k12", guid, "k20", "3000"));
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.PostMultipart("handler.ashx", data.Take(3000).ToArray(), "kc", "c02", "k12", guid, "k20", "0"));

            string ended = Reply.Decode(host.Get("handler.ashx?kc=c03&k12=" + guid));
            Assert.StartsWith("[OK]classic.bin:" + Path.Combine(host.Uploads, "classic.bin"), ended);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(host.Uploads, "classic.bin")));
        }

        [Fact]
        public void ChunkForUnpreparedGuidFailsWith029()
        {
            string reply = host.PostMultipart("handler.ashx", RandomBytes(10), "kc", "c02", "k12", Guid.NewGuid().ToString("N"), "k20", "0");
            Assert.Equal("[FAIL]029|Not found temp file on server", Reply.Decode(reply));
        }
    }
}
