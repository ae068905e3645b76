using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SolsaNix.Controller.System
{
    /// <summary>
    /// The current user's IE (WinINet) proxy. Windows-only: elsewhere SetIEProxy throws (no such key).
    /// </summary>
    public class Sysproxy
    {
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        private const int INTERNET_OPTION_REFRESH = 37;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Writes ProxyEnable (and ProxyServer when enabling) under Internet Settings, then tells
        /// WinINet that its settings changed.
        /// </summary>
        public static void SetIEProxy(bool enable, string proxyServer, bool global)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true))
            {
                key.SetValue("ProxyEnable", enable ? 1 : 0);
                if (enable)
                {
                    key.SetValue("ProxyServer", proxyServer);
                }
            }
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
