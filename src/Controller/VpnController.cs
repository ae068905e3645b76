/*
 * Static entry point the UI uses to start, stop and reload the VPN through one shared VPNService.
 * On first use, its static constructor may start SimpleWebService and sets the PAC URL. It also
 * launches background loops: one checks the connection while the status is 3, and, if traffic
 * display is on, another polls traffic every second.
 */
using log4net.Util;
using SolsaNix.ConfigTemp;
using SolsaNix.Util;
using System;
using System.Threading.Tasks;
using evsavia.windows.client;
using evsavia.windows.client.ServiceCenter;

namespace SolsaNix.Controller
{
    public class VpnController
    {
        public static VPNService vpnService;
        private static Task connectTask;
        private static Task trafficTask;
        /// <summary>
        /// Runs once, on first access to any member. In test mode SimpleWebService starts before
        /// VPNService, which then hands it its ports.
        /// </summary>
        static VpnController()
        {
            if (JsHandler.isTest)
            { 
                SimpleWebService.Start();
            }
            vpnService = new VPNService();
            vpnService.PacUrl = string.Format("http://localhost:{0}/pac", SimpleWebService.WebPort);
            // The loop never exits normally. It idles while the status is not 3, re-checks every 2
            // seconds (1000 plus 1000 ms) while the check fails, and waits a minute after a
            // success.
            connectTask = Task.Run(async () => {
                while (true)
                {
                    await Task.Delay(1000);
                    if (JsHandler.currentStatus != 3)
                    {
                        continue;
                    }
                    // Here the result of CheckConnect only changes how long the loop waits.
                    if (!ConnectTestHelper.CheckConnect(vpnService.HttpPort))
                    {
                        await Task.Delay(1000);
                        continue;
                    }
                    await Task.Delay(60000);
                }
            }).ContinueWith((result) => {
                // The loop has no exit, so this continuation runs only if the loop throws; it then
                // tells the UI the connection is down.
                JsHandler.browseCommand.Enqueue("s2c.conntectStatus(0)");
            });
            // The displayTraffic flag is read only once, when the class is first used, so turning
            // it on later starts no traffic polling.
            if (JsHandler.displayTraffic)
            {
                trafficTask = Task.Factory.StartNew(async () =>
                {
                    while (true)
                    {
                        await Task.Delay(1000);
                        if (JsHandler.currentStatus == 3)
                        {
                            ConnectTestHelper.GetTraffic(vpnService.ApiPort);
                        }
                    }
                });
            }
        }

        public static void ReloadVpn()
        {
            vpnService.ReReload();
        }

        /// <summary>
        /// Same as ReloadVpn: both restart sing-box on the current ports, and only when the status
        /// is non-zero.
        /// </summary>
        public static void SwitchTun()
        {
            vpnService.ReReload();
        }

        /// <summary>
        /// Exceptions from starting, including a failed config write, are logged and swallowed, so
        /// the caller sees no error.
        /// </summary>
        public static void CreateVpn()
        {
            try
            {
                vpnService.StartVpn();
            }
            catch (Exception e)
            {
                LogHelper.info(e.ToString());
                Console.WriteLine(e);
            }
        }
        public static void CloseVpn()
        {
            try
            {
                vpnService.StopVpn();
            }
            catch (Exception e)
            {
                LogHelper.info(e.ToString());
                Console.WriteLine(e);
            }
        }
    }
}
