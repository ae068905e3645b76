/*
 * Runs VpnController end to end against sing-box.exe beside the tests, covering connect, reload
 * and disconnect, a broken node, the connection probe, traffic totals and idle CPU. Every test
 * shares the static JsHandler state and VpnController.vpnService, so the assembly attribute turns
 * off parallel runs. Drain empties browseCommand, so each test reads only the page calls it
 * caused. Connect supplies a running core, and Site a local 204 site that ProbeUrl is pointed at.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SolsaNix.Controller;
using SolsaNix.Util;
using evsavia.windows.client;
using evsavia.windows.client.ServiceCenter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolsaNix.Tests
{
    /// <summary>
    /// Runs the core's stand-in, sing-box.exe, which the build puts beside the tests.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Runs once as the test module loads, before any test uses VpnController, so isTest is
        /// already set at that first use.
        /// </summary>
        [ModuleInitializer]
        internal static void InTestMode()
        {
            // VpnController then starts SimpleWebService itself.
            JsHandler.isTest = true;
        }

        static List<string> Drain()
        {
            List<string> commands = new List<string>();
            while (JsHandler.browseCommand.TryDequeue(out string command))
            {
                commands.Add(command);
            }
            return commands;
        }

        static string Node(string server)
        {
            // This node has a port, unlike the broken node in
            // ConnectWithABrokenNodeLeavesTheCoreStopped.
            return "{protocol:'socks',protocolConfig:{server:'" + server + "',port:1080}}";
        }

        // Connects and waits until the core takes connections on its http inbound.
        static VPNService Connect()
        {
            JsHandler.currentConfData = ConfigTests.Node(Node("socks.example.com"));
            VpnController.CreateVpn();
            VPNService service = VpnController.vpnService;
            Assert.NotNull(service.tunPro);
            // Polls up to 51 times, 100 ms apart (about 5 s); on the 51st failure the filter is
            // false, so the SocketException escapes and fails the test.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", service.HttpPort).Dispose();
                    return service;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        // A site on this machine that answers 204, as the probe URL expects.
        static HttpListener Site()
        {
            HttpListener site = new HttpListener();
            int port = SimpleWebService.GetFirstAvailablePort(18000, false);
            site.Prefixes.Add($"http://127.0.0.1:{port}/");
            site.Start();
            Task.Run(async () =>
            {
                // The loop ends when Stop or Close makes the pending GetContextAsync throw.
                while (site.IsListening)
                {
                    HttpListenerContext context = await site.GetContextAsync();
                    context.Response.StatusCode = 204;
                    context.Response.Close();
                }
            });
            ConnectTestHelper.ProbeUrl = $"http://127.0.0.1:{port}/generate_204";
            return site;
        }

        [Fact]
        public void ConnectReloadAndDisconnectRunTheCore()
        {
            // Drops calls left by earlier tests, so the Contains checks below see only this test's
            // calls.
            Drain();
            JsHandler.currentConfData = ConfigTests.Node(Node("first.example.com"));
            VpnController.CreateVpn();
            Process first = VpnController.vpnService.tunPro;
            Process second = null;
            try
            {
                Assert.False(first.HasExited);
                Assert.Equal(3, JsHandler.currentStatus);
                // vpnStatus 3 is the connected value that JsHandler.currentStatus also holds.
                Assert.Contains("s2c.vpnStatusChange({vpnStatus:3})", Drain());
                Assert.Contains("first.example.com", File.ReadAllText("config.json"));

                JsHandler.currentConfData = ConfigTests.Node(Node("second.example.com"));
                VpnController.ReloadVpn();
                second = VpnController.vpnService.tunPro;
                // Reload is expected to end the first core process, start a second one and rewrite
                // config.json with the new node.
                Assert.True(first.WaitForExit(5000));
                Assert.False(second.HasExited);
                Assert.Contains("second.example.com", File.ReadAllText("config.json"));
            }
            finally
            {
                VpnController.CloseVpn();
            }
            List<string> commands = Drain();
            // The stopping call (5) must be queued before the off call (0).
            Assert.True(commands.IndexOf("s2c.vpnStatusChange({vpnStatus:5})") < commands.IndexOf("s2c.vpnStatusChange({vpnStatus:0})"));
            Assert.Equal(0, JsHandler.currentStatus);
            Assert.True(second.WaitForExit(5000));
        }

        [Fact]
        public void ConnectWithABrokenNodeLeavesTheCoreStopped()
        {
            // The node has no port; CreateVpn must not throw, must leave tunPro null and must keep
            // the status at 0.
            JsHandler.currentConfData = ConfigTests.Node("{protocol:'socks',protocolConfig:{server:'socks.example.com'}}");
            VpnController.CreateVpn();
            Assert.Null(VpnController.vpnService.tunPro);
            Assert.Equal(0, JsHandler.currentStatus);
        }

        [Fact]
        public void ProbeTellsWhetherTheSiteAnswersThroughTheCore()
        {
            HttpListener site = Site();
            VPNService service = Connect();
            try
            {
                // The probe loop outlives a connect; its end would tell the page the connection dropped.
                Thread.Sleep(1500);
                // Reflection reads VpnController's non-public static connectTask field, which must
                // still be running 1.5 s after connecting.
                Task probeLoop = (Task)typeof(VpnController).GetField("connectTask", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.False(probeLoop.IsCompleted);
                Drain();
                Assert.True(ConnectTestHelper.CheckConnect(service.HttpPort));
                Assert.Contains("s2c.conntectStatus(1)", Drain());
                // Once the site stops, the probe through the core fails, and CheckConnect queues
                // status 0.
                site.Stop();
                Assert.False(ConnectTestHelper.CheckConnect(service.HttpPort));
                Assert.Contains("s2c.conntectStatus(0)", Drain());
            }
            finally
            {
                VpnController.CloseVpn();
                site.Close();
            }
        }

        [Fact]
        public void TrafficTotalsGrowAfterARequestThroughTheCore()
        {
            HttpListener site = Site();
            VPNService service = Connect();
            try
            {
                // Both totals must rise across one probe: upload from the forwarded request,
                // download from the 204 answer.
                long[] before = Traffic(service);
                ConnectTestHelper.CheckConnect(service.HttpPort);
                long[] after = Traffic(service);
                Assert.True(after[0] > before[0] && after[1] > before[1]);
            }
            finally
            {
                VpnController.CloseVpn();
                site.Close();
            }
        }

        static long[] Traffic(VPNService service)
        {
            Drain();
            ConnectTestHelper.GetTraffic(service.ApiPort);
            // Last takes the newest traffic call, and the regex takes its two numbers; for
            // example, s2c.trafficChange({up:310,down:95}) gives [310, 95]. If GetTraffic queued
            // nothing, Last throws.
            Match totals = Regex.Match(Drain().Last(c => c.StartsWith("s2c.trafficChange")), @"up:(\d+),down:(\d+)");
            return new[] { long.Parse(totals.Groups[1].Value), long.Parse(totals.Groups[2].Value) };
        }

        [Fact]
        public void AnIdleDisconnectedProcessUsesNextToNoCpu()
        {
            Assert.NotNull(VpnController.vpnService);
            Assert.NotEqual(3, JsHandler.currentStatus);
            // Measures the CPU of the whole test process, including any background loop started
            // earlier, over 2 s of sleep; it must stay under 1 s.
            TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(2000);
            Assert.True(Process.GetCurrentProcess().TotalProcessorTime - before < TimeSpan.FromSeconds(1));
        }
    }
}
