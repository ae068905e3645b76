/*
 * VLess outbound model with the shared "proxy" tag. OutBoundHelper never sets flow, so it is
 * written as an empty string, and the optional blocks are omitted while null.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class VLess
    {
        public string type { get; set; } = "vless";
        public string tag { get; set; } = "proxy";
        public string server { get; set; } = string.Empty;
        public int server_port { get; set; }
        public string uuid { get; set; } = string.Empty;
        public string flow { get; set; }   = string.Empty;
        public _TLS tls { get; set; }
        public _Multiplex multiplex { get; set; }
        public _Transport transport { get; set; }
    }
}
