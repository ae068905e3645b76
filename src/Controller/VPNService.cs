/*
 * Owns the local ports and the sing-box process. Ports are picked at construction and again on
 * each start, published to SimpleWebService and passed to SingboxPro.SwitchTun. ReReload restarts
 * on the same ports, while StopVpn kills sing-box processes by name. Progress is reported through
 * JsHandler.currentStatus and queued s2c.vpnStatusChange scripts: 3 once a process runs, 5 while
 * stopping, and 0 when stopped or failed.
 */
using SolsaNix.Util;
using System;
using System.Diagnostics;
using evsavia.windows.client;
using evsavia.windows.client.ServiceCenter;
using SolsaNix.Controller.System;

namespace SolsaNix.Controller
{
    public class VPNService
    {
        public string PacUrl { get; set; }
        public int SockPort = 11000; // 本地socket端口
        public int HttpPort = 13000; // 本地http端口
        public int ApiPort = 9090;   // 本地流量管理api
        /// <summary>
        /// The tracked sing-box process, or null when none was started or it was stopped; each
        /// restart kills it before starting another.
        /// </summary>
        public Process tunPro = null;
        /// <summary>
        /// Ports come from SimpleWebService.GetFirstAvailablePort starting at the defaults. The API
        /// port keeps 9090 unless traffic display is on, and SimpleWebService is given the HTTP and
        /// SOCKS ports.
        /// </summary>
        public VPNService()
        {
            SockPort= SimpleWebService.GetFirstAvailablePort(11000, false);
            HttpPort = SimpleWebService.GetFirstAvailablePort(13000, false);
            if (JsHandler.displayTraffic)
            {
                ApiPort = SimpleWebService.GetFirstAvailablePort(9090, false);
            }

            SimpleWebService.HttpPort = HttpPort;
            SimpleWebService.SockPort = SockPort;
        }


        // 启动或者重启sing-box进程
        private void createSingBoxProcess()
        {
            // Ports are chosen again here, so a start can land on different ports than the
            // constructor picked.
            SockPort = SimpleWebService.GetFirstAvailablePort(11000, false);
            HttpPort = SimpleWebService.GetFirstAvailablePort(13000, false);
            if (JsHandler.displayTraffic)
            {
                ApiPort = SimpleWebService.GetFirstAvailablePort(9090, false);
            }

            SimpleWebService.HttpPort = HttpPort;
            SimpleWebService.SockPort = SockPort;
            // A live earlier process is killed, along with the first process named sing-box. A
            // kill failure is only logged, and the handle is dropped anyway.
            if (tunPro != null && !tunPro.HasExited)
            {
                try
                {
                    tunPro.Kill();
                    KillProcessByName("sing-box");
                }
                catch (Exception e)
                {
                    LogHelper.info(e.ToString());
                }
                tunPro = null;
            }
            // A null result leaves the status unchanged, because SwitchTun has already sent
            // conntectStatus(0) to the UI.
            tunPro=SingboxPro.SwitchTun(SockPort, HttpPort, ApiPort);

            if (tunPro != null && !tunPro.HasExited)
            {
                JsHandler.browseCommand.Enqueue("s2c.vpnStatusChange({vpnStatus:3})");
                JsHandler.currentStatus = 3;
            }
        }
        /// <summary>
        /// Restarts only when the status is non-zero. Unlike createSingBoxProcess, it keeps the current
        /// ports. Any exception resets the status to 0.
        /// </summary>
        public void ReReload()
        {
            if (JsHandler.currentStatus != 0)
            {
                try
                {
                    if (tunPro != null && !tunPro.HasExited)
                    {
                        try
                        {
                            tunPro.Kill();
                            KillProcessByName("sing-box");
                        }
                        catch (Exception e)
                        {
                            LogHelper.info(e.ToString());
                        }
                        tunPro = null;
                    }
                    // Reuses the ports from the last start or the constructor, so SimpleWebService
                    // and the new config still agree.
                    tunPro = SingboxPro.SwitchTun(SockPort, HttpPort, ApiPort);

                    if (tunPro != null && !tunPro.HasExited)
                    {
                        JsHandler.browseCommand.Enqueue("s2c.vpnStatusChange({vpnStatus:3})");
                        JsHandler.currentStatus = 3;
                    }

                }
                catch (Exception ex)
                {
                    LogHelper.info(ex.ToString());
                    Console.WriteLine(ex);
                    JsHandler.currentStatus = 0;
                    JsHandler.browseCommand.Enqueue("s2c.vpnStatusChange({vpnStatus:0})");
                }
            }
        }

        public void StartVpn()
        {
            createSingBoxProcess();
        }

        /// <summary>
        /// Reports status 5 first, then kills the first process under each of the three sing-box
        /// names and the tracked process. It then calls Sysproxy.SetIEProxy(false, null, true).
        /// </summary>
        public void StopVpn()
        {
            try
            {
                JsHandler.browseCommand.Enqueue("s2c.vpnStatusChange({vpnStatus:5})");
                KillProcessByName("sing-box");
                KillProcessByName("sing-box_x64");
                KillProcessByName("sing-box_x86");
                if (tunPro != null && !tunPro.HasExited)
                {
                    try
                    {
                        tunPro.Kill();
                    }
                    catch (Exception e)
                    {
                        LogHelper.info(e.ToString());
                    }
                    tunPro = null;
                }
                Sysproxy.SetIEProxy(false, null, true);
            }
            catch (Exception e)
            {
                LogHelper.info(e.ToString());
                Console.WriteLine($"Error: {e}");
            }
            // These run after the catch, so even a failed stop ends with status 0 and tells the
            // UI.
            JsHandler.currentStatus = 0;
            JsHandler.browseCommand.Enqueue("s2c.vpnStatusChange({vpnStatus:0})");
        }

        /// <summary>
        /// Kills only the first process whose name matches exactly, without an ".exe" suffix, so
        /// further instances keep running. A kill failure is logged and swallowed.
        /// </summary>
        private void KillProcessByName(string name)
        {
            Process mProcess = null;

            // 获取当前所有进程 
            Process[] processes = Process.GetProcesses();

            // 查找指定程序名 
            foreach (Process p in processes)
            {
                if (p.ProcessName == name)
                {
                    mProcess = p;
                    break;
                }
            }

            // 结束程序 
            if (mProcess != null && !mProcess.HasExited)
            {
                try
                {
                    mProcess.Kill();
                }
                catch (Exception e)
                {
                    LogHelper.info(e.ToString());
                }
            }
        }
    }
}
