/*
 * Holds domain and IP rule text; both start as empty strings rather than null.
 */
namespace SolsaNix.ConfigTemp.SingBox
{
    public class RuleConfig
    {
        public string domains { get; set; }=string.Empty;
        public string ips { get; set; }=string.Empty;
    }
}
