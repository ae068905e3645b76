/*
 * Fetches the PAC script from the service's PacUrl and runs FindProxyForURL in the Jint JavaScript
 * engine. Also checks that GetFirstAvailablePort skips ports held by TCP listeners, and ports held
 * by UDP listeners only when udp is true.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Jint;
using SolsaNix.Controller;
using evsavia.windows.client.ServiceCenter;
using Xunit;

namespace SolsaNix.Tests
{
    public class PacTests
    {
        [Fact]
        public async Task PacScriptSendsLocalHostsDirectAndTheRestToTheCorePorts()
        {
            VPNService service = VpnController.vpnService;
            string script = await new HttpClient().GetStringAsync(service.PacUrl);
            Engine engine = new Engine().Execute(script);
            foreach (string host in new[] { "192.168.1.10", "10.0.0.1", "localhost" })
            {
                // Private-range addresses and localhost are expected to go DIRECT.
                Assert.Equal("DIRECT", engine.Invoke("FindProxyForURL", "http://" + host + "/", host).AsString());
            }
            // Any other host gets the core's HTTP port, then SOCKS5, then DIRECT as fallbacks,
            // filled in from the current ports.
            Assert.Equal($"HTTP 127.0.0.1:{service.HttpPort};SOCKS5 127.0.0.1:{service.SockPort};DIRECT;",
                engine.Invoke("FindProxyForURL", "http://example.com/", "example.com").AsString());
        }

        [Fact]
        public void GetFirstAvailablePortPassesOverHeldPorts()
        {
            // Port 0 lets the system pick a free port, so the test depends on no fixed number.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            try
            {
                Assert.NotEqual(port, SimpleWebService.GetFirstAvailablePort(port, false));
            }
            finally
            {
                tcp.Stop();
            }
            // The same port, now held only by UDP, counts as free unless udp is true.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
            {
                Assert.Equal(port, SimpleWebService.GetFirstAvailablePort(port, false));
                Assert.NotEqual(port, SimpleWebService.GetFirstAvailablePort(port, true));
            }
        }
    }
}
