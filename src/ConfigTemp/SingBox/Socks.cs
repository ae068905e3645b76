/*
 * Socks outbound model with the protocol version fixed at "5" and the shared "proxy" tag; blank
 * credentials stay empty strings in the output.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class Socks
    {
        public string type { get; set; } = "socks";
        public string tag { get; set; } = "proxy";
        public string server { get; set; }  = string.Empty;
        public int server_port { get; set; }
        public string version { get; set; } = "5";
        public string username { get; set; }  = string.Empty;
        public string password { get; set; }  = string.Empty;
    }
}
