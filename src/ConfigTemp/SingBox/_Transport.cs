using System.Collections.Generic;

namespace SolsaNix.ConfigTemp.SingBox
{
    /// <summary>
    /// The websocket transport. headers exists from the start, so GetTransport can set Host.
    /// </summary>
    public class _Transport
    {
        public string type { get; set; } = "ws";
        public string path { get; set; } = string.Empty;
        public Dictionary<string, string> headers { get; set; } = new Dictionary<string, string>();
    }
}
