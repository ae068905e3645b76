/*
 * TLS settings: an instance always means TLS is enabled, and disable_sni is set when no server
 * name is known.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class _TLS
    {
        public bool enabled { get; set; } = true;
        public string server_name { get; set; } = string.Empty;
        public bool disable_sni { get; set; }
    }
}
