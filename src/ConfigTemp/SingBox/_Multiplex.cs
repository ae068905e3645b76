/*
 * Multiplex settings: every instance is written enabled, with 4 max connections and 4 min streams.
 * max_streams stays 0, since nothing here sets it.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class _Multiplex
    {
        public bool enabled { get; set; } = true;
        public string protocol { get; set; } = "yamux";
        public int max_connections { get; set; } = 4;
        public int min_streams { get; set; } = 4;
        public int max_streams { get; set; }
    }
}
