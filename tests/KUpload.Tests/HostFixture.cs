/*
 * Starts one web site per fixture for the HTTP tests and gives them helpers to call it. The
 * constructor walks up from the test output folder to the repository root, which it finds by the
 * presence of host/serve. It then copies web/ and the test pages into a fresh temporary folder,
 * adds the built assemblies in bin/, picks a free loopback port and launches host/serve on that
 * folder and port. It polls the check request until the site answers. The request helpers all
 * block on the one shared HttpClient. Reply decodes SELRITIX replies with the library's own
 * routines, and Dispose stops the server processes before deleting the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Com.Obtarix.KUpload.Util;
using Xunit;

namespace KUpload.Tests
{
    /// <summary>
    /// Serves a copy of web/ (with the freshly built library in bin/) through host/serve:
    /// Apache with mod_mono on a free loopback port.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public readonly string Web;
        public readonly string Uploads;
        public readonly string BaseUrl;
        /// <summary>
        /// One client serves every request, and its two-minute timeout matches the startup deadline
        /// below.
        /// </summary>
        public readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        private readonly Process apache;

        public HostFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // GetDirectoryName on a path ending in a slash returns that same folder, so the slash
            // is trimmed first to make each pass move one level up.
            while (!File.Exists(Path.Combine(root, "host", "serve")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }

            // The GUID-named folder keeps each fixture's site apart, and Dispose uses this path to
            // find the server processes.
            Web = Path.Combine(Path.GetTempPath(), "kupload-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(root, "web"), Web);
            // The test pages land in the same folder after web/, replacing any files with the same
            // name.
            Copy(Path.Combine(root, "tests", "KUpload.Tests", "pages"), Web);
            Directory.CreateDirectory(Path.Combine(Web, "bin"));
            foreach (string dll in new[] { "Com.Obtarix.KUpload.dll", "DotNetZip.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(Web, "bin", dll));
            }
            Uploads = Path.Combine(Web, "uploads");

            // Port 0 lets the OS choose a free port, and the listener is stopped at once so the
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";

            Client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0");
            // setsid runs the script in a session of its own, and the folder path on this command
            // line is the pattern pkill matches in Dispose.
            apache = Process.Start(new ProcessStartInfo("setsid", "bash " + Path.Combine(root, "host", "serve") + " " + Web + " " + port) { UseShellExecute = false });
            DateTime until = DateTime.Now.AddMinutes(2);
            while (true)
            {
                try
                {
                    // Polls every half second. Exceptions are swallowed only while the two-minute
                    // deadline has not passed; after that the next one escapes and the fixture
                    // fails.
                    if (Get("handler.ashx?r=check") == "<SELRITIX>[OK]</SELRITIX>") break;
                }
                catch (Exception) when (DateTime.Now < until)
                {
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Copies only top-level files, never subfolders, and skips any whose path contains
        /// EmptyImage. A missing source folder is ignored.
        /// </summary>
        private static void Copy(string from, string to)
        {
            if (!Directory.Exists(from)) return;
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from).Where(f => !f.Contains("EmptyImage")))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
        }

        public string Get(string path)
        {
            return Client.GetStringAsync(BaseUrl + path).Result;
        }

        /// <summary>GET as an html5 client does: the request carries the page's Origin.</summary>
        public string GetFromPage(string path)
        {
            return Fetch(path, "Origin", BaseUrl.TrimEnd('/')).Content.ReadAsStringAsync().Result;
        }

        /// <summary>GET with extra request headers (name, value, ...), answering the whole response.</summary>
        public HttpResponseMessage Fetch(string path, params string[] headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + path);
            // Headers arrive as name, value pairs and are added as given, without the client's
            // header-format checks.
            for (int i = 0; i < headers.Length; i += 2)
            {
                request.Headers.TryAddWithoutValidation(headers[i], headers[i + 1]);
            }
            return Client.SendAsync(request).Result;
        }

        public string Post(string path, HttpContent content)
        {
            return Client.PostAsync(BaseUrl + path, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts form fields and, when given, one file part, as multipart/form-data.</summary>
        public string PostMultipart(string path, byte[] file, params string[] fields)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            // Fields arrive as name, value pairs, and the file part is always named file with the
            // file name blob.
            for (int i = 0; i < fields.Length; i += 2)
            {
                form.Add(new StringContent(fields[i + 1]), fields[i]);
            }
            if (file != null)
            {
                form.Add(new ByteArrayContent(file), "file", "blob");
            }
            return Post(path, form);
        }

        public void Dispose()
        {
            // Sends TERM to every process whose full command line contains this fixture's folder.
            // It then waits up to 30 seconds for the launched script before the folder is removed.
            Process.Start("pkill", "-TERM -f " + Web).WaitForExit();
            apache.WaitForExit(30000);
            Client.Dispose();
            Directory.Delete(Web, true);
        }
    }

    /// <summary>
    /// Binds HostFixture to the host collection, so HandlerTests and SiteTests share one site and
    /// their tests do not run in parallel.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>Reads the handler's replies with the project's own decoding.</summary>
    public class Reply : CommonUtils
    {
        /// <summary>"[OK]" or "[FAIL]" followed by the decoded rest of a &lt;SELRITIX&gt; reply.</summary>
        public static string Decode(string reply, string mode = "1")
        {
            // Singleline lets the body span newlines, and an optional underscore after the status
            // is dropped before decoding. An empty body gives only the status:
            // <SELRITIX>[OK]</SELRITIX> decodes to [OK].
            Match m = Regex.Match(reply, @"<SELRITIX>(\[OK\]|\[FAIL\])_?(.*)</SELRITIX>", RegexOptions.Singleline);
            Assert.True(m.Success, "not a SELRITIX reply: " + reply);
            return m.Groups[1].Value + (m.Groups[2].Value == "" ? "" : GetDecryptStringCommon(m.Groups[2].Value, mode, null));
        }

        public static string Encode(string text, string mode = "1")
        {
            return GetEncryptStringCommon(text, mode, null);
        }

        /// <summary>Packs parameters as the client does in k00: key\fvalue pairs joined by \v.</summary>
        public static string Pack(params string[] pairs)
        {
            string data = "";
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // Example: Pack("a","1","b","2") builds a, form feed, 1, vertical tab, b, form
                // feed, 2, then encodes it in mode 1 and URL-escapes the result.
                data += (i == 0 ? "" : StaticVariables.strVertical.ToString()) + pairs[i] + StaticVariables.strFormfeed + pairs[i + 1];
            }
            return Uri.EscapeDataString(Encode(data));
        }
    }
}
