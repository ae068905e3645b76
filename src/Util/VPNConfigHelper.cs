using System.IO;
using Newtonsoft.Json;
using SolsaNix.ConfigTemp;
using SolsaNix.ConfigTemp.SingBox;
using evsavia.windows.client;

namespace SolsaNix.Util
{
    public class VPNConfigHelper
    {
        /// <summary>
        /// SingBoxConfig.ConfTemp with every token filled in for JsHandler.currentConfData. The
        /// outbound goes in last, so a token inside the node's own values stays as it is.
        /// </summary>
        public static string BuildBoxConfig(int sockPort, int httpPort, int apiPort, bool isTun)
        {
            string cachePath = JsonConvert.ToString(Path.Combine(Directory.GetCurrentDirectory(), "cache.db"));
            return SingBoxConfig.ConfTemp
                .Replace("$HttpPort", httpPort.ToString())
                .Replace("$SocksPort", sockPort.ToString())
                .Replace("$IsSysProxy", isTun ? "false" : "true")
                .Replace("$TUNSwitch", isTun ? SingBoxConfig.TunTemp.Replace("$TUNNAME", "SolsaNix") : string.Empty)
                .Replace("$RouteFilter", SingBoxConfig.RouteFilter)
                .Replace("$CachePath", cachePath.Substring(1, cachePath.Length - 2))
                .Replace("$ClashApi", JsHandler.displayTraffic ? SingBoxConfig.ClashApi.Replace("$ApiPort", apiPort.ToString()) : string.Empty)
                .Replace("$ProxyConf", OutBoundHelper.GetProxyStr());
        }
    }
}
