/*
 * Writes a fresh config.json and starts sing-box.exe on it as a hidden child process. Both files
 * sit in the current directory, which is also made the process's working directory. If the start
 * fails, the UI is told the connection is down and null is returned, so callers must check for
 * null before using the process.
 */
using SolsaNix.Util;
using System;
using System.Diagnostics;
using System.IO;
using evsavia.windows.client;

namespace SolsaNix.Controller.System
{
    public class SingboxPro
    {
        public static Process SwitchTun(int sockPort, int httpPort, int apiPort)
        {
            var jsonConf = VPNConfigHelper.BuildBoxConfig(sockPort, httpPort, apiPort, false);
            // Overwrites any earlier config.json. This runs outside the try, so a failed write
            // reaches the caller instead of the catch below.
            File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), "config.json"), jsonConf);
            Process proTemp = new Process();
            try
            {
                string singBoxPath = Path.Combine(Directory.GetCurrentDirectory(), "sing-box.exe");
                proTemp.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                proTemp.StartInfo.FileName = singBoxPath;
                proTemp.StartInfo.Arguments = " run";
                proTemp.StartInfo.Verb = "runas";
                proTemp.StartInfo.ErrorDialog = true;
                // Starting the process directly, without the shell, is what allows standard input
                // and output to be redirected.
                proTemp.StartInfo.UseShellExecute = false;
                proTemp.StartInfo.CreateNoWindow = true;
                proTemp.StartInfo.RedirectStandardInput = true;
                proTemp.StartInfo.RedirectStandardOutput = true;
                proTemp.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Queues the s2c.conntectStatus(0) script for the browser side to show the failed
                // connection.
                JsHandler.browseCommand.Enqueue("s2c.conntectStatus(0)");
                // Returning null signals the failure to VPNService, which marks the VPN as running
                // only for a live process.
                proTemp = null;
            }
            return proTemp;
        }
    }
}
