/*
 * VMess outbound model with the shared "proxy" tag. Security defaults to "auto" and alter_id to 0
 * when the source config gives neither.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class VMess
    {
        public string type { get; set; } = "vmess";
        public string tag { get; set; } = "proxy";
        public string server { get; set; }  = string.Empty;
        public int server_port { get; set; }
        public string uuid { get; set; } =string.Empty;
        public string security { get; set; } = "auto";
        public int alter_id { get; set; }
        public _TLS tls { get; set; }
        public _Multiplex multiplex { get; set; }
        public _Transport transport { get; set; }
    }
}
