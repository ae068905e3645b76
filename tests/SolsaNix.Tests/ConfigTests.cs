/*
 * Checks the sing-box config that VPNConfigHelper.BuildBoxConfig builds from
 * JsHandler.currentConfData by parsing it as JSON and asserting on the inbounds, the outbound
 * tagged proxy, the optional blocks and the fields each protocol needs. Nodes are written as
 * relaxed JSON, with unquoted keys and single quotes, which Json.NET accepts. Because
 * currentConfData and displayTraffic are static, each test sets the node just before building, and
 * displayTraffic is restored in a finally.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaNix.Util;
using evsavia.windows.client;
using evsavia.windows.client.ServiceCenter.Data;
using Xunit;

namespace SolsaNix.Tests
{
    public class ConfigTests
    {
        public static ProxyConfData Node(string json)
        {
            return JsonConvert.DeserializeObject<ProxyConfData>(json);
        }

        static JToken Proxy(string node)
        {
            JsHandler.currentConfData = Node(node);
            // The ports are fixed at socks 11001, http 13001 and API 9091; Single throws unless
            // exactly one outbound carries the proxy tag.
            return JObject.Parse(VPNConfigHelper.BuildBoxConfig(11001, 13001, 9091, false))["outbounds"].Single(o => (string)o["tag"] == "proxy");
        }

        [Fact]
        public void BuildBoxConfigFillsPortsProxyAndOptionalBlocks()
        {
            JsHandler.currentConfData = Node("{protocol:'ss',protocolConfig:{server:'ss.example.com',port:8388,'encrypt-method':'aes-128-gcm',password:'pw',plugin:'obfs-local',plugin_opts:'obfs=http'}}");
            JObject config = JObject.Parse(VPNConfigHelper.BuildBoxConfig(11001, 13001, 9091, false));
            // Inbound 0 is expected to be the http one on 13001 and inbound 1 the socks one on
            // 11001; with isTun false, set_system_proxy is true and there is no tun inbound, so
            // two inbounds in all.
            Assert.Equal(13001, (int)config["inbounds"][0]["listen_port"]);
            Assert.True((bool)config["inbounds"][0]["set_system_proxy"]);
            Assert.Equal(11001, (int)config["inbounds"][1]["listen_port"]);
            Assert.Equal(2, config["inbounds"].Count());
            JToken proxy = config["outbounds"].Single(o => (string)o["tag"] == "proxy");
            // The node's own keys, such as server and plugin_opts, are expected to come through
            // into the outbound.
            Assert.Equal("ss.example.com", (string)proxy["server"]);
            Assert.Equal("obfs=http", (string)proxy["plugin_opts"]);
            Assert.Equal("127.0.0.1:9091", (string)config["experimental"]["clash_api"]["external_controller"]);
            Assert.Equal("proxy", (string)config["route"]["rules"].Last["outbound"]);
            Assert.EndsWith("cache.db", (string)config["experimental"]["cache_file"]["path"]);

            // displayTraffic is static state shared with every other test, so the finally puts it
            // back even when the build throws.
            JsHandler.displayTraffic = false;
            try
            {
                config = JObject.Parse(VPNConfigHelper.BuildBoxConfig(11001, 13001, 9091, true));
            }
            finally
            {
                JsHandler.displayTraffic = true;
            }
            // With displayTraffic off, no clash_api block is expected; with isTun true, a third
            // tun inbound appears and set_system_proxy turns false.
            Assert.Null(config["experimental"]["clash_api"]);
            Assert.Equal("tun", (string)config["inbounds"][2]["type"]);
            Assert.False((bool)config["inbounds"][0]["set_system_proxy"]);
        }

        /// <summary>
        /// Each case maps a protocol name to its sing-box type and checks one field. The port is
        /// given as the string '1' but must come out as the number 1, and address must win as
        /// server, since the trojan case also has server:'other'.
        /// </summary>
        [Theory]
        [InlineData("{protocol:'ss',protocolConfig:{address:'h',port:'1','encrypt-method':'none',password:'p'}}", "shadowsocks", "method", "none")]
        [InlineData("{protocol:'socks',protocolConfig:{address:'h',port:'1',username:'u'}}", "socks", "username", "u")]
        [InlineData("{protocol:'vmess',protocolConfig:{address:'h',port:'1',username:'id',aid:'2'}}", "vmess", "alter_id", "2")]
        [InlineData("{protocol:'vless',protocolConfig:{address:'h',port:'1',username:'id'}}", "vless", "uuid", "id")]
        [InlineData("{protocol:'trojan',protocolConfig:{address:'h',server:'other',port:'1',password:'p'}}", "trojan", "password", "p")]
        public void EachProtocolGivesItsOutbound(string node, string type, string key, string value)
        {
            JToken proxy = Proxy(node);
            Assert.Equal(type, (string)proxy["type"]);
            Assert.Equal("h", (string)proxy["server"]);
            Assert.Equal(1, (int)proxy["server_port"]);
            Assert.Equal(value, (string)proxy[key]);
        }

        [Fact]
        public void TlsWsAndMuxFlagsBuildTheirBlocks()
        {
            // tls:true and ws:'TRUE' show that the flags are read from both booleans and strings,
            // whatever their case. With no sni, server_name is expected to fall back to ws-host,
            // and amux with smux:'false' to give yamux.
            JToken proxy = Proxy("{protocol:'vmess',protocolConfig:{address:'h',port:1,username:'id',tls:true,ws:'TRUE','ws-path':'/ray','ws-host':'cdn.example.com',smux:'false',amux:'true'}}");
            Assert.Equal("cdn.example.com", (string)proxy["tls"]["server_name"]);
            Assert.Equal("/ray", (string)proxy["transport"]["path"]);
            Assert.Equal("cdn.example.com", (string)proxy["transport"]["headers"]["Host"]);
            Assert.Equal("yamux", (string)proxy["multiplex"]["protocol"]);

            proxy = Proxy("{protocol:'trojan',protocolConfig:{address:'h',port:1,password:'p',tls:'true',sni:'sni.example.com',h2mux:'true'}}");
            Assert.Equal("sni.example.com", (string)proxy["tls"]["server_name"]);
            Assert.Null(proxy["transport"]);
            Assert.Equal("h2mux", (string)proxy["multiplex"]["protocol"]);

            // With ws:'false' no transport is built, and for vless no multiplex block is expected
            // despite amux; tls with neither sni nor ws-host gives disable_sni.
            proxy = Proxy("{protocol:'vless',protocolConfig:{address:'h',port:1,username:'id',tls:true,ws:'false',amux:'true'}}");
            Assert.True((bool)proxy["tls"]["disable_sni"]);
            Assert.Null(proxy["transport"]);
            Assert.Null(proxy["multiplex"]);
        }

        [Fact]
        public void ABrokenNodeFailsAsOutBoundHelperSays()
        {
            // BuildBoxConfig is expected to throw KeyNotFoundException for a trojan node with no
            // password, and FormatException for a port that doesn't parse as a number.
            Assert.Throws<KeyNotFoundException>(() => Proxy("{protocol:'trojan',protocolConfig:{address:'h',port:1}}"));
            Assert.Throws<System.FormatException>(() => Proxy("{protocol:'socks',protocolConfig:{address:'h',port:'x'}}"));
        }
    }
}
