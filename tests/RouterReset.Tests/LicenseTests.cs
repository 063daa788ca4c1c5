using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LicenseUtility;
using Xunit;

// The licence tests change the process's proxy: no test runs beside them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RouterReset.Tests
{
    // The licence client through a proxy on 127.0.0.1, as http_proxy points it there.
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// Read when xUnit constructs the instance for a test, which is before that test's UseProxy
        /// call, so this holds the proxy the process had.
        /// </summary>
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        /// <summary>
        /// Requests sent through the default proxy then reach this local port, whatever host their
        /// URL names.
        /// </summary>
        private static void UseProxy(int port)
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
        }

        [Fact]
        public void TheStandInServerRefusesEveryCall()
        {
            using (var server = new StandIn("license_server.py"))
            {
                UseProxy(server.Port);

                // Each call has its own form of refusal: a message, a JSON fragment, a bare
                // status, false, or DateTime.MinValue.
                Assert.Equal("Trial refused", License.trial("user@example.com", "app1"));
                Assert.Contains("\"status\": \"refused\"", License.check("L-1", "app1"));
                Assert.Equal("refused", License.transaction("L-1", "T-1"));
                Assert.Equal("refused", License.infotop("L-1", "item1", "user1", "order1"));
                Assert.Equal("refused", License.infotop("L-1", "user@example.com"));
                Assert.False(License.unregist("L-1", "app1"));
                Assert.Equal(DateTime.MinValue, License.getLimitDate("user@example.com", "app1"));

                // Contains on the list needs an exact match, so one printed line must equal the
                // whole path, with the first entry of getMacAll between the licence or email and
                // the app.
                Assert.Contains("/users/unregist/L-1/" + License.getMacAll()[0] + "/app1", server.Lines);
                Assert.Contains("/licenses/show/user@example.com/" + License.getMacAll()[0] + "/app1", server.Lines);
            }
        }

        [Fact]
        public void AnAnswerForAnotherEmailOrLicenceGivesNothing()
        {
            // A server whose every answer grants another email and licence.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The thread is a background thread because it loops forever and the listener is never
            // stopped, so it must not keep the test process alive.
            new Thread(() =>
            {
                const string body = "<?xml version=\"1.0\"?><response><result><email>other@example.com</email><msg>Trial granted</msg><status>granted</status></result>"
                    + "<license email=\"other@example.com\" limit=\"2030-01-01\"/></response>";
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()))
                    {
                        // Reads request lines up to the blank line that ends the headers;
                        // everything after it is ignored.
                        while (reader.ReadLine() != "") { }
                        // body.Length counts characters, and that equals the byte count here only
                        // because the body is plain ASCII; disposing the writer flushes the reply.
                        writer.Write("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                    }
                }
            }) { IsBackground = true }.Start();
            UseProxy(((IPEndPoint)listener.LocalEndpoint).Port);

            // An answer that names another email or licence must give an empty string or MinValue,
            // not the granted values.
            Assert.Equal("", License.trial("user@example.com", "app1"));
            Assert.Equal("", License.transaction("L-1", "T-1"));
            Assert.Equal(DateTime.MinValue, License.getLimitDate("user@example.com", "app1"));
        }

        [Fact]
        public void AServerThatCannotBeReachedThrows()
        {
            // The port was released as soon as it was found, so the connection to the proxy is
            // expected to fail with a WebException.
            UseProxy(StandIn.FreePort());

            Assert.Throws<WebException>(() => License.trial("user@example.com", "app1"));
        }
    }
}
