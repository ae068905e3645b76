using System.Collections.Concurrent;
using evsavia.windows.client.ServiceCenter.Data;

namespace evsavia.windows.client
{
    /// <summary>
    /// State shared between the web page and the core. browseCommand holds the s2c.* script calls
    /// for the page, queued from several tasks at once.
    /// </summary>
    public class JsHandler
    {
        public static ProxyConfData currentConfData;
        public static ConcurrentQueue<string> browseCommand = new ConcurrentQueue<string>();
        // 0 off, 3 connected, 5 stopping.
        public static int currentStatus = 0;
        public static bool displayTraffic = true;
        public static bool isTest = false;
    }
}
