/*
 * Turns the current connection settings into one sing-box outbound JSON object tagged "proxy".
 * GetProxyStr flattens the protocol config into string pairs and builds the matching model:
 * Shadowsocks, Socks, VMess, VLess or Trojan. For the last three it attaches TLS, WebSocket
 * transport and multiplex blocks from GetTLS, GetTransport and GetMultiplex. Each of those returns
 * null when its feature is off. Serialization drops nulls, so the output holds only the features
 * that are switched on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using evsavia.windows.client;
using evsavia.windows.client.ServiceCenter.Data;

namespace SolsaNix.ConfigTemp.SingBox
{
    public class OutBoundHelper
    {
        public static string GetProxyStr()
        {
            // The settings come from shared state, so JsHandler.currentConfData must be set before
            // this runs.
            ProxyConfData proxyConfData = JsHandler.currentConfData;
            // The JSON round trip turns protocolConfig into plain string pairs, so numbers and
            // booleans arrive as text. For example, port 443 becomes "443", which is why ports go
            // through Convert.ToInt32 and flags are compared as text.
            Dictionary<string, string> dictTmp = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(proxyConfData.protocolConfig));
            object proxyObj=null;
            // The host may come as "server" or "address"; an existing "address" wins, so every
            // branch below reads "address" alone.
            if (dictTmp.ContainsKey("server") && !dictTmp.ContainsKey("address"))
            {
                dictTmp["address"] = dictTmp["server"];
            }
            // Required keys are indexed directly and nothing here catches the errors. A missing
            // "address", "port" or protocol secret throws KeyNotFoundException, and a non-numeric
            // port throws FormatException. Protocol names match case-sensitively.
            if (proxyConfData.protocol == "ss")
            {
                Shadowsocks bound = new Shadowsocks
                {
                    server = dictTmp["address"],
                    server_port = Convert.ToInt32(dictTmp["port"]),
                    method = dictTmp["encrypt-method"],
                    password = dictTmp["password"]
                };
                // Plugin fields are copied only when non-blank. Otherwise they keep their
                // empty-string defaults, which are still written, since only nulls are dropped.
                if (dictTmp.ContainsKey("plugin") && !string.IsNullOrWhiteSpace(dictTmp["plugin"]))
                {
                    bound.plugin = dictTmp["plugin"];
                }
                if (dictTmp.ContainsKey("plugin_opts") && !string.IsNullOrWhiteSpace(dictTmp["plugin_opts"]))
                {
                    bound.plugin_opts = dictTmp["plugin_opts"];
                }
                proxyObj = bound;
            }
            else if (proxyConfData.protocol == "socks")
            {
                Socks bound = new Socks{
                    server= dictTmp["address"],
                   server_port = Convert.ToInt32(dictTmp["port"]),
                };
                if (dictTmp.ContainsKey("username") && !string.IsNullOrWhiteSpace(dictTmp["username"]))
                {
                    bound.username= dictTmp["username"];
                }
                if (dictTmp.ContainsKey("password") && !string.IsNullOrWhiteSpace(dictTmp["password"]))
                {
                    bound.password= dictTmp["password"];
                }
                proxyObj = bound;
            }
            else if (proxyConfData.protocol == "vmess")
            {
                // VMess and VLess both take the user id from the "username" key.
                VMess bound=new VMess{
                    server = dictTmp["address"],
                    server_port = Convert.ToInt32(dictTmp["port"]),
                    uuid =dictTmp["username"],
                };
                if(dictTmp.ContainsKey("security") && !string.IsNullOrWhiteSpace(dictTmp["security"]))
                {
                    bound.security= dictTmp["security"];
                }
                // The alter id comes from the first non-blank key in the order alter_id, aid,
                // alterId; with none of them it stays 0.
                if (dictTmp.ContainsKey("alter_id") && !string.IsNullOrWhiteSpace(dictTmp["alter_id"]))
                {
                    bound.alter_id = Convert.ToInt32(dictTmp["alter_id"]);
                }else if (dictTmp.ContainsKey("aid") && !string.IsNullOrWhiteSpace(dictTmp["aid"]))
                {
                    bound.alter_id = Convert.ToInt32(dictTmp["aid"]);
                }
                else if (dictTmp.ContainsKey("alterId") && !string.IsNullOrWhiteSpace(dictTmp["alterId"]))
                {
                    bound.alter_id = Convert.ToInt32(dictTmp["alterId"]);
                }
                // Each helper returns null when its flag is off, and a null property is left out
                // of the JSON.
                bound.tls = GetTLS(dictTmp);
                bound.transport = GetTransport(dictTmp);
                bound.multiplex = GetMultiplex(dictTmp);
                proxyObj = bound;
                
            }
            else if (proxyConfData.protocol == "vless")
            {
                VLess bound=new VLess
                {
                    server = dictTmp["address"],
                    server_port = Convert.ToInt32(dictTmp["port"]),
                    uuid = dictTmp["username"]
                };
                bound.tls = GetTLS(dictTmp);
                bound.transport= GetTransport(dictTmp);
                bound.multiplex=GetMultiplex(dictTmp);
                proxyObj = bound;
            }
            else if (proxyConfData.protocol == "trojan")
            {
                Trojan bound = new Trojan
                {
                    server = dictTmp["address"],
                    server_port = Convert.ToInt32(dictTmp["port"]),
                    password = dictTmp["password"]
                };
                bound.tls = GetTLS(dictTmp);
                bound.transport = GetTransport(dictTmp);
                bound.multiplex = GetMultiplex(dictTmp);
                proxyObj = bound;
            }

            // Any other protocol value, including null, leaves proxyObj null, and the caller gets
            // an empty string instead of JSON.
            if (proxyObj == null)
            {
                return string.Empty;
            }

            // Null properties are omitted, but ints and empty strings are kept. For example, a
            // Socks outbound without credentials still writes "username": "".
            return JsonConvert.SerializeObject(proxyObj, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented
            });
        }

        /// <summary>
        /// Builds the TLS block only when "tls" equals "true" in any letter case, so "True" also
        /// counts.
        /// </summary>
        private static _TLS GetTLS(Dictionary<string, string> dictTmp)
        {
            if (dictTmp.ContainsKey("tls") && "true".Equals(dictTmp["tls"], StringComparison.OrdinalIgnoreCase))
            {
                _TLS tls = new _TLS();

                // The server name comes from "sni", falling back to "ws-host". For example, no sni
                // and ws-host "a.example" gives server_name "a.example".
                if (dictTmp.ContainsKey("sni") && !string.IsNullOrWhiteSpace(dictTmp["sni"]))
                {
                    tls.server_name= dictTmp["sni"];
                }else if (dictTmp.ContainsKey("ws-host") && !string.IsNullOrWhiteSpace(dictTmp["ws-host"]))
                {
                    tls.server_name = dictTmp["ws-host"];
                }
                // With neither key set, the name stays empty and SNI is switched off rather than
                // sent empty.
                if (string.IsNullOrEmpty(tls.server_name))
                {
                    tls.disable_sni = true;
                }
                return tls;
            }
            return null;
        }

        /// <summary>
        /// Builds a WebSocket transport only when "ws" is "true". The path comes from "ws-path" and
        /// the Host header from "ws-host", each only when non-blank.
        /// </summary>
        private static _Transport GetTransport(Dictionary<string, string> dictTmp)
        {
            if (dictTmp.ContainsKey("ws") && "true".Equals(dictTmp["ws"], StringComparison.OrdinalIgnoreCase))
            {
                _Transport transport = new _Transport();
                if (dictTmp.ContainsKey("ws-path") && !string.IsNullOrWhiteSpace(dictTmp["ws-path"]))
                {
                    transport.path = dictTmp["ws-path"];
                }
                if (dictTmp.ContainsKey("ws-host") && !string.IsNullOrWhiteSpace(dictTmp["ws-host"]))
                {
                    transport.headers["Host"]  = dictTmp["ws-host"];
                }
                return transport;
            }
            return null;
        }

        private static _Multiplex GetMultiplex(Dictionary<string, string> dictTmp)
        {
            // This test looks at keys only, not values. "amux" alone does not pass it, so a config
            // with only "amux" gets no multiplex block.
            if (dictTmp.ContainsKey("yamux") || dictTmp.ContainsKey("smux") || dictTmp.ContainsKey("h2mux"))
            {
                _Multiplex mult = new _Multiplex();

                // The first true flag wins, in the order yamux, amux, smux, h2mux, and amux also
                // maps to "yamux". For example, smux "false" with h2mux "true" gives "h2mux".
                if (dictTmp.ContainsKey("yamux") && "true".Equals(dictTmp["yamux"], StringComparison.OrdinalIgnoreCase))
                {
                    mult.protocol="yamux";
                }else if (dictTmp.ContainsKey("amux") && "true".Equals(dictTmp["amux"], StringComparison.OrdinalIgnoreCase))
                {
                    mult.protocol = "yamux";
                
                }
                else if (dictTmp.ContainsKey("smux") && "true".Equals(dictTmp["smux"], StringComparison.OrdinalIgnoreCase))
                {
                    mult.protocol = "smux";
                }
                else if (dictTmp.ContainsKey("h2mux") && "true".Equals(dictTmp["h2mux"], StringComparison.OrdinalIgnoreCase))
                {
                    mult.protocol  = "h2mux";
                }
                else
                {
                    // Keys that are present but all false produce no multiplex block at all,
                    // rather than a disabled one.
                    mult = null;
                }
                return mult;
            }
            return null;
        }
    }
}
