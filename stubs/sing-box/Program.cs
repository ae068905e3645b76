// Stand-in for the sing-box core, not sing-box itself: SingboxPro starts it as sing-box.exe with
// "run". It reads config.json from its working directory and refuses one that is not JSON or has no
// outbound tagged proxy. It serves the http inbound on 127.0.0.1 as a plain HTTP proxy that
// forwards absolute-URI requests straight to their target (the real core goes through the proxy
// outbound's server), counting the bytes each way, and where experimental.clash_api sets an
// external_controller it answers GET /connections there with those counts. It runs until killed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

class SingBoxStandIn
{
    static long uploadTotal;
    static long downloadTotal;

    static int Main(string[] args)
    {
        if (args.Length == 0 || args[0] != "run")
        {
            Console.Error.WriteLine("usage: sing-box run");
            return 1;
        }
        int httpPort;
        string controller = null;
        try
        {
            JsonElement config = JsonDocument.Parse(File.ReadAllText("config.json")).RootElement;
            if (!config.GetProperty("outbounds").EnumerateArray().Any(outbound => outbound.TryGetProperty("tag", out JsonElement tag) && tag.GetString() == "proxy"))
            {
                throw new InvalidDataException("no outbound tagged proxy");
            }
            // Only the first http inbound is served; the socks inbound, a tun inbound and
            // set_system_proxy are ignored in this stub, whereas the real core opens them and,
            // with set_system_proxy, sets the system proxy.
            httpPort = config.GetProperty("inbounds").EnumerateArray().First(inbound => inbound.GetProperty("type").GetString() == "http").GetProperty("listen_port").GetInt32();
            if (config.TryGetProperty("experimental", out JsonElement experimental) && experimental.TryGetProperty("clash_api", out JsonElement clashApi))
            {
                controller = clashApi.GetProperty("external_controller").GetString();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("config.json: " + e.Message);
            return 1;
        }
        if (controller != null)
        {
            Serve(IPEndPoint.Parse(controller), AnswerConnections);
        }
        Serve(new IPEndPoint(IPAddress.Loopback, httpPort), Forward);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    // Accepts connections and hands each, with its request head, to the handler.
    static void Serve(IPEndPoint endPoint, Func<NetworkStream, string, Task> handle)
    {
        TcpListener listener = new TcpListener(endPoint);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try
                        {
                            NetworkStream stream = client.GetStream();
                            await handle(stream, await ReadHead(stream));
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(e.Message);
                        }
                    }
                });
            }
        });
    }

    static async Task<string> ReadHead(Stream stream)
    {
        StringBuilder head = new StringBuilder();
        byte[] one = new byte[1];
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            if (await stream.ReadAsync(one, 0, 1) == 0)
            {
                throw new EndOfStreamException("connection closed in the request head");
            }
            head.Append((char)one[0]);
        }
        return head.ToString();
    }

    static async Task Forward(NetworkStream client, string head)
    {
        string[] lines = head.Split("\r\n");
        string[] request = lines[0].Split(' ');
        // A CONNECT request, whose target is host:port rather than an absolute http URI, gets 400
        // in this stub, while the real core's http inbound tunnels it.
        if (request.Length != 3 || !Uri.TryCreate(request[1], UriKind.Absolute, out Uri target) || target.Scheme != "http")
        {
            await Answer(client, "400 Bad Request", string.Empty);
            return;
        }
        using TcpClient server = new TcpClient();
        try
        {
            await server.ConnectAsync(target.Host, target.Port);
        }
        catch (SocketException)
        {
            await Answer(client, "502 Bad Gateway", string.Empty);
            return;
        }
        StringBuilder forwarded = new StringBuilder($"{request[0]} {target.PathAndQuery} {request[2]}\r\n");
        foreach (string line in lines.Skip(1).Where(line => line.Length > 0 && !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("Proxy-Connection:", StringComparison.OrdinalIgnoreCase)))
        {
            forwarded.Append(line).Append("\r\n");
        }
        byte[] bytes = Encoding.Latin1.GetBytes(forwarded.Append("Connection: close\r\n\r\n").ToString());
        NetworkStream upstream = server.GetStream();
        await upstream.WriteAsync(bytes);
        Interlocked.Add(ref uploadTotal, bytes.Length);
        _ = Copy(client, upstream, count => Interlocked.Add(ref uploadTotal, count));
        await Copy(upstream, client, count => Interlocked.Add(ref downloadTotal, count));
    }

    static async Task Copy(Stream from, Stream to, Action<int> counted)
    {
        byte[] buffer = new byte[16384];
        int count;
        while ((count = await from.ReadAsync(buffer)) > 0)
        {
            await to.WriteAsync(buffer.AsMemory(0, count));
            counted(count);
        }
    }

    static Task AnswerConnections(NetworkStream client, string head)
    {
        if (!head.StartsWith("GET /connections "))
        {
            return Answer(client, "404 Not Found", string.Empty);
        }
        // The real Clash API's /connections body also lists the open connections and memory use;
        // this one carries only the two totals.
        return Answer(client, "200 OK", $"{{\"uploadTotal\":{Interlocked.Read(ref uploadTotal)},\"downloadTotal\":{Interlocked.Read(ref downloadTotal)}}}");
    }

    static async Task Answer(Stream client, string status, string body)
    {
        await client.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
    }
}
