/*
 * Trojan outbound model with the shared "proxy" tag. Its TLS, multiplex and transport blocks stay
 * null, and so out of the JSON, unless OutBoundHelper fills them.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class Trojan
    {
        public string type { get; set; } = "trojan";
        public string tag { get; set; } = "proxy";
        public string server { get; set; }  = string.Empty;
        public int server_port { get; set; }
        public string password { get; set; }  = string.Empty;

        public _TLS tls { get; set; }
        public _Multiplex multiplex { get; set; }
        public _Transport transport { get; set; }
    }
}
