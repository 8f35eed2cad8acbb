/*
 * Drives handler.ashx and events.ashx on the shared host to check config delivery, the empty
 * image, the cloud upload and download steps, custom requests, debug logging and the calls a page
 * can make. events.ashx is called with a t value that differs per scenario. Each test checks the
 * decoded reply or a file the site writes into the served folder. A second class runs on a site of
 * its own, so its first c00 is the one that triggers the daily clean.
 */
using System;
using System.IO;
using System.Net.Http;
using Com.Obtarix.KUpload.Util;
using Xunit;

namespace KUpload.Tests
{
    /// <summary>Config, empty image, cloud, custom request and debug logging, through the host.</summary>
    [Collection("host")]
    public class SiteTests
    {
        private readonly HostFixture host;

        public SiteTests(HostFixture host)
        {
            this.host = host;
        }

        private static string Q(string value)
        {
            return Uri.EscapeDataString(value);
        }

        [Fact]
        public void ConfigXmlComesBackEncoded()
        {
            // The config file is written straight into the served folder, and k14 names it within
            // config/.
            Directory.CreateDirectory(Path.Combine(host.Web, "config"));
            File.WriteAllText(Path.Combine(host.Web, "config", "site.xml"), "<config><width>500</width></config>");

            Assert.Equal("[OK]<config><width>500</width></config>", Reply.Decode(host.Get("handler.ashx?kc=c21&k14=site.xml")));
            // the same name in the query and the form: the query's value counts
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("k14", "none.xml") });
            // The form sends none.xml for k14. Getting site.xml's content back shows the query
            // string wins.
            Assert.Equal("[OK]<config><width>500</width></config>", Reply.Decode(host.Post("handler.ashx?kc=c21&k14=site.xml", form)));
        }

        [Fact]
        public void ConfigXmlErrors()
        {
            Assert.Equal("[FAIL]004|The config xml file does not exist in that location", Reply.Decode(host.Get("handler.ashx?kc=c21&k14=none.xml")));
            // Without k14 the failure is 003 instead of 004.
            Assert.Equal("[FAIL]003|Config physical path is null or empty", Reply.Decode(host.Get("handler.ashx?kc=c21")));
        }

        [Fact]
        public void EmptyImageIsSentAsJpeg()
        {
            // c00 is requested first. The fixture never copies EmptyImage.jpg, so the bytes
            // compared are whatever the site holds under that name afterwards.
            host.Get("handler.ashx?kc=c00");
            HttpResponseMessage response = host.Fetch("handler.ashx?kc=c23");

            Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
            Assert.Equal(File.ReadAllBytes(Path.Combine(host.Web, "EmptyImage.jpg")), response.Content.ReadAsByteArrayAsync().Result);
        }

        [Theory]
        [InlineData("0", "0", "docs/report-site.pdf\fhttps://storage.test/docs/report.pdf?put")]
        [InlineData("1", "0", "docs/report-site.pdf")]
        [InlineData("2", "0", "docs/report-site.pdf\ftemp-id\ftemp-secret\ftemp-token")]
        [InlineData("3", "0", "docs/report-site.pdf")]
        [InlineData("1", "100", "docs/report.pdf")]
        public void CloudUploadPrepareAnswersKeyAndAccessForEachAuthMethod(string method, string sent, string expected)
        {
            // kg00 picks the auth method and kg03 is the sent count. With nothing sent, the key
            // becomes docs/report-site.pdf. Method 0 follows it with an upload address and method
            // 2 with three temporary credentials, separated by form feeds. With 100 sent, method 1
            // answers the original key.
            string reply = host.Get("events.ashx?t=cloud&kc=c70&k14=report.pdf&kg00=" + method + "&kg01=" + Q("docs/report.pdf") + "&kg02=1000&kg03=" + sent);
            Assert.Equal("[OK]" + expected, Reply.Decode(reply));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("100")]
        public void CloudAuthMethod2WithoutTemporaryKeysAnswersTheSiteKeys(string sent)
        {
            // With the sitekeys setup, method 2 answers the original key and the site's three
            // credentials, whether or not bytes were sent.
            string reply = host.Get("events.ashx?t=sitekeys&kc=c70&k14=report.pdf&kg00=2&kg01=" + Q("docs/report.pdf") + "&kg02=1000&kg03=" + sent);
            Assert.Equal("[OK]docs/report.pdf\fsite-id\fsite-secret\fsite-token", Reply.Decode(reply));
        }

        [Fact]
        public void CloudUploadEndReportsTheResultToTheAfterHandler()
        {
            // kg05 holds a code and a message split by a backspace. The reply joins code, message
            // and key with bars.
            string reply = host.Get("events.ashx?t=cloud&kc=c71&k14=report.pdf&kg01=key1&kg02=1000&kg03=400&kg05=" + Q("1\bnetwork down"));
            Assert.Equal("[OK]1|network down|key1", Reply.Decode(reply));
        }

        [Fact]
        public void CloudDownloadPrepareAnswersThePresignedAddress()
        {
            // Method 1 answers a download address, while method 0 answers a bare [OK] with no
            // body.
            Assert.Equal("[OK]https://storage.test/key2?get", Reply.Decode(host.Get("events.ashx?t=cloud&kc=c72&k14=a.pdf&kg00=1&kg01=key2&kg02=10&kg03=0")));
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("events.ashx?t=cloud&kc=c72&k14=a.pdf&kg00=0&kg01=key2&kg02=10&kg03=0"));
        }

        [Fact]
        public void CloudDownloadEndReportsTheResultToTheAfterHandler()
        {
            string key = Guid.NewGuid().ToString("N");
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("events.ashx?t=cloud&kc=c73&k14=a.pdf&kg01=" + key + "&kg02=10&kg03=10&kg05=" + Q("2\btimed out")));
            // The result lands in uploads/cloud-<key>.txt, and a fresh key keeps this run's file
            // apart from others.
            Assert.Equal("2|timed out", File.ReadAllText(Path.Combine(host.Uploads, "cloud-" + key + ".txt")));
        }

        [Fact]
        public void CustomRequestHandlerWritesTheReply()
        {
            // The custom handler's text comes back as is, without the SELRITIX wrapper.
            Assert.Equal("custom reply to me", host.Get("events.ashx?t=custom&kc=c900&who=me"));
        }

        private string TodaysLog()
        {
            // Log files are named by local date under logs/, and a missing file reads as empty.
            string log = Path.Combine(host.Web, "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void DebugModeWritesTheDaysLogUnlessTheLoggerClearsTheFlag()
        {
            string loud = Guid.NewGuid().ToString("N"), quiet = Guid.NewGuid().ToString("N");
            // Fresh GUIDs make each request's log lines identifiable, and the quietlog setup is
            // expected to leave no trace of its request.
            host.Get("events.ashx?t=log&kc=c16&k12=" + loud);
            host.Get("events.ashx?t=quietlog&kc=c16&k12=" + quiet);

            Assert.Contains("GUID : " + loud, TodaysLog());
            Assert.DoesNotContain(quiet, TodaysLog());
        }

        [Fact]
        public void PublicCallsReadTheRequestsParameters()
        {
            string note = Guid.NewGuid().ToString("N");
            // k21 is repeated, and the page writes one result per line.
            string[] lines = host.Get("events.ashx?t=api&kc=c01&k21=a&k21=b&note=" + note).Split('\n');

            Assert.Equal("a|b", lines[0]);
            Assert.Equal("a|b", lines[1]);
            Assert.Equal("Upload", lines[2]);
            // Line four is a bare reply body, so it is wrapped in SELRITIX tags before decoding.
            Assert.Equal("[FAIL]905|from the api", Reply.Decode("<SELRITIX>" + lines[3] + "</SELRITIX>"));
            Assert.Contains("note " + note, TodaysLog());
        }
    }

    /// <summary>The daily garbage clean runs on the first c00 of a site, so it gets a site of its own.</summary>
    public class GarbageCleanTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture host;

        public GarbageCleanTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void FirstCheckOfTheDayRemovesOldTempFoldersAndTheirUploads()
        {
            string oldGuid = Guid.NewGuid().ToString("N"), newGuid = Guid.NewGuid().ToString("N");
            // Each c01 creates a GUID-named folder under uploads/raonktemp holding a GUID-named
            // temp file, alongside the upload name given in k14.
            host.Get("handler.ashx?kc=c01&k12=" + oldGuid + "&k13=10&k14=old.bin&k17=");
            host.Get("handler.ashx?kc=c01&k12=" + newGuid + "&k13=10&k14=new.bin&k17=");
            string oldFolder = Path.Combine(host.Uploads, "raonktemp", oldGuid);
            // Back-dating both the temp file and its folder by three days makes only the old
            // upload look stale.
            File.SetLastWriteTime(Path.Combine(oldFolder, oldGuid + StaticVariables.strTempSuffix), DateTime.Now.AddDays(-3));
            Directory.SetLastWriteTime(oldFolder, DateTime.Now.AddDays(-3));

            // The fixture's startup only polled r=check, so this c00 is the site's first and runs
            // the clean.
            Assert.StartsWith("<SELRITIX>Hello SELRITIX", host.Get("handler.ashx?kc=c00"));

            Assert.False(Directory.Exists(oldFolder));
            Assert.False(File.Exists(Path.Combine(host.Uploads, "old.bin")));
            Assert.True(Directory.Exists(Path.Combine(host.Uploads, "raonktemp", newGuid)));
            Assert.True(File.Exists(Path.Combine(host.Uploads, "new.bin")));
        }
    }
}
