/*
 * A console driver for the core. It reads the node file path and an optional probe URL from its
 * arguments and starts the PAC web service. A background task then empties the page-call queue
 * onto the console every 100 ms while the main thread reads commands. Each connect or reload line
 * reads the node file again, deserializes it into JsHandler.currentConfData and then calls
 * VpnController. Any exception from a command is printed and the loop goes on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolsaNix.Controller;
using SolsaNix.Util;
using evsavia.windows.client.ServiceCenter;
using evsavia.windows.client.ServiceCenter.Data;

namespace evsavia.windows.client
{
    /// <summary>
    /// The start: Program NODE.json [PROBE-URL]. It stands in for the web page by printing each
    /// queued s2c.* call, and takes connect, reload, disconnect and exit on standard input.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Program NODE.json [PROBE-URL]");
                return;
            }
            if (args.Length > 1)
            {
                // Replaces the default address that ConnectTestHelper.CheckConnect requests
                // through the core.
                ConnectTestHelper.ProbeUrl = args[1];
            }
            // Start picks WebPort from 10000 upward and begins serving /pac before any command is
            // read.
            SimpleWebService.Start();
            Console.WriteLine("PAC: " + VpnController.vpnService.PacUrl);
            // Task.Run uses a thread-pool thread, which does not keep the process alive once Main
            // returns.
            Task.Run(async () =>
            {
                while (true)
                {
                    PrintCommands();
                    await Task.Delay(100);
                }
            });
            string line;
            // ReadLine gives null at the end of input, which ends the loop just as exit does;
            // input is trimmed, so surrounding spaces are ignored.
            while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                try
                {
                    switch (line.Trim())
                    {
                        case "connect":
                            // The file is read again on every connect, so the node can be edited
                            // while the program runs; a missing file or bad JSON throws into the
                            // catch below.
                            JsHandler.currentConfData = JsonConvert.DeserializeObject<ProxyConfData>(File.ReadAllText(args[0]));
                            VpnController.CreateVpn();
                            break;
                        case "reload":
                            JsHandler.currentConfData = JsonConvert.DeserializeObject<ProxyConfData>(File.ReadAllText(args[0]));
                            VpnController.ReloadVpn();
                            break;
                        case "disconnect":
                            VpnController.CloseVpn();
                            break;
                        default:
                            Console.WriteLine("commands: connect, reload, disconnect, exit");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // The core is closed on both exit paths, and the last PrintCommands flushes the calls
            // CloseVpn queued, since the printer task may not run again before the process ends.
            VpnController.CloseVpn();
            PrintCommands();
        }

        private static void PrintCommands()
        {
            // The lock keeps the 100 ms printer and the final flush in Main from interleaving
            // their output; enqueuers don't take it, and ConcurrentQueue needs none for them.
            lock (JsHandler.browseCommand)
            {
                while (JsHandler.browseCommand.TryDequeue(out string command))
                {
                    Console.WriteLine(command);
                }
            }
        }
    }
}
