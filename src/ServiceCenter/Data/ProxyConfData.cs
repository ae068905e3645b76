namespace evsavia.windows.client.ServiceCenter.Data
{
    /// <summary>
    /// The node the user picked. protocol is ss, socks, vmess, vless or trojan; protocolConfig is
    /// the node's flat settings object as read from JSON.
    /// </summary>
    public class ProxyConfData
    {
        public string protocol { get; set; }
        public object protocolConfig { get; set; }
    }
}
