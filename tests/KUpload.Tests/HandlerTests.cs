/*
 * Checks the handler's basic replies over HTTP on the shared host: the plain check answer, the c00
 * banner, the 002 failure for an unknown command, and that a request packed and encoded in mode 2
 * gets a reply in mode 2.
 */
using Com.Obtarix.KUpload.Util;
using Xunit;

namespace KUpload.Tests
{
    [Collection("host")]
    public class HandlerTests
    {
        private readonly HostFixture host;

        public HandlerTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void CheckRequestAnswersOk()
        {
            Assert.Equal("<SELRITIX>[OK]</SELRITIX>", host.Get("handler.ashx?r=check"));
        }

        [Fact]
        public void HandlerCheckAnswersVersionBanner()
        {
            Assert.StartsWith("<SELRITIX>Hello SELRITIX 2018-" + StaticVariables.strServerVersion + StaticVariables.strFormfeed, host.Get("handler.ashx?kc=c00"));
        }

        [Fact]
        public void UnknownCommandFailsWith002()
        {
            Assert.Equal("[FAIL]002|Wrong command value", Reply.Decode(host.Get("handler.ashx?kc=c99")));
        }

        [Fact]
        public void Mode2ParametersAndReplyShareOneKey()
        {
            // The parameter text is a key, a form feed, then the value. A leading underscore on
            // the encoded text is trimmed before it goes into k01, and Decode drops an optional
            // one from the reply.
            string k01 = Reply.Encode("kc" + StaticVariables.strFormfeed + "c99", "2").TrimStart('_');
            Assert.Equal("[FAIL]002|Wrong command value", Reply.Decode(host.Get("handler.ashx?k01=" + System.Uri.EscapeDataString(k01)), "2"));
        }
    }
}
