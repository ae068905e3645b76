/*
 * Reports connection health and traffic to the page by enqueuing s2c.* calls. CheckConnect fetches
 * ProbeUrl through the core's local HTTP inbound, and GetTraffic reads the totals from the Clash
 * API on the given port. Both block the calling thread on their HTTP call, with a five-second
 * timeout.
 */
using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using evsavia.windows.client;

namespace SolsaNix.Util
{
    /// <summary>
    /// Probes the connection through the core and reads its traffic from the Clash API, telling the
    /// page through JsHandler.browseCommand.
    /// </summary>
    public class ConnectTestHelper
    {
        /// <summary>
        /// The address probed through the core's HTTP inbound.
        /// </summary>
        public static string ProbeUrl = "http://www.gstatic.com/generate_204";

        public static bool CheckConnect(int httpPort)
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:" + httpPort) };
                using (HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(5) })
                {
                    // A non-2xx answer, a timeout or a refused connection all fall through to the
                    // status 0 call below, so each check queues exactly one status call.
                    if (client.GetAsync(ProbeUrl).GetAwaiter().GetResult().IsSuccessStatusCode)
                    {
                        JsHandler.browseCommand.Enqueue("s2c.conntectStatus(1)");
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            JsHandler.browseCommand.Enqueue("s2c.conntectStatus(0)");
            return false;
        }

        public static void GetTraffic(int apiPort)
        {
            try
            {
                // UseProxy = false keeps this request off any system proxy, so it goes straight to
                // loopback.
                HttpClientHandler handler = new HttpClientHandler { UseProxy = false };
                using (HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(5) })
                {
                    JObject totals = JObject.Parse(client.GetStringAsync("http://127.0.0.1:" + apiPort + "/connections").GetAwaiter().GetResult());
                    // Example: a body with uploadTotal 120 and downloadTotal 4096 queues
                    // s2c.trafficChange({up:120,down:4096}); a missing field makes the cast throw,
                    // which is only logged.
                    JsHandler.browseCommand.Enqueue(string.Format("s2c.trafficChange({{up:{0},down:{1}}})", (long)totals["uploadTotal"], (long)totals["downloadTotal"]));
                }
            }
            catch (Exception e)
            {
                LogHelper.info(e.ToString());
            }
        }
    }
}
