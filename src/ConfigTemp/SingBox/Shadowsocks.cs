/*
 * Shadowsocks outbound model serialized as sing-box JSON. Its "proxy" tag is the name the
 * SingBoxConfig DNS and route rules send traffic to, and method defaults to "none".
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class Shadowsocks
    {
        public string type { get; set; } = "shadowsocks";
        public string tag { get; set; } = "proxy";
        public string server { get; set; }  = string.Empty;
        public int server_port { get; set; }
        public string method { get; set; }  = "none";
        public string password { get; set; }  = string.Empty;
        public string plugin { get; set; }  = string.Empty;
        public string plugin_opts { get; set; }  = string.Empty;
    }
}
