using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using SolsaNix.ConfigTemp;

namespace evsavia.windows.client.ServiceCenter
{
    /// <summary>
    /// Picks free local ports and serves the PAC script for the core's current ports on WebPort.
    /// </summary>
    public class SimpleWebService
    {
        public static int HttpPort;
        public static int SockPort;
        public static int WebPort;

        /// <summary>
        /// The first port from startPort upward that no TCP listener holds, nor a UDP one when udp
        /// is true.
        /// </summary>
        public static int GetFirstAvailablePort(int startPort, bool udp)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IEnumerable<IPEndPoint> listeners = properties.GetActiveTcpListeners();
            if (udp)
            {
                listeners = listeners.Concat(properties.GetActiveUdpListeners());
            }
            HashSet<int> used = new HashSet<int>(listeners.Select(endPoint => endPoint.Port));
            for (int port = startPort; port <= IPEndPoint.MaxPort; port++)
            {
                if (!used.Contains(port))
                {
                    return port;
                }
            }
            throw new InvalidOperationException("No free port from " + startPort);
        }

        /// <summary>
        /// Serves GET /pac on localhost:WebPort with the ports as they are at request time; any
        /// other path is 404.
        /// </summary>
        public static void Start()
        {
            WebPort = GetFirstAvailablePort(10000, false);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", WebPort));
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    HttpListenerResponse response = context.Response;
                    if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/pac")
                    {
                        byte[] body = Encoding.UTF8.GetBytes(PACConfig.ConfTemp2
                            .Replace("$HttpPort", HttpPort.ToString())
                            .Replace("$SockPort", SockPort.ToString()));
                        response.ContentType = "application/x-ns-proxy-autoconfig";
                        response.ContentLength64 = body.Length;
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                    response.Close();
                }
            });
        }
    }
}
