/*
 * Text templates for the sing-box configuration, filled by replacing $-placeholders. ConfTemp is
 * the whole config, and TunTemp, ClashApi and RouteFilter are fragments for its $TUNSwitch,
 * $ClashApi and $RouteFilter slots. $ProxyConf takes one outbound object. TunTemp and ClashApi
 * carry their own leading comma, so leaving $TUNSwitch or $ClashApi empty still gives valid JSON.
 */
namespace SolsaNix.ConfigTemp
{
    public class SingBoxConfig
    {
        /// <summary>
        /// $HttpPort and $SocksPort are unquoted numbers, and $IsSysProxy is an unquoted literal,
        /// so it must be true or false. $ProxyConf is followed by the template's own comma and
        /// takes an object tagged "proxy", like the one OutBoundHelper.GetProxyStr builds. DNS
        /// rules send geolocation-cn names to "local", block ads, and send geolocation-!cn names to
        /// "remote" via the proxy. The route first hands DNS to dns_out and drops UDP on ports 135,
        /// 137-139 and 5353. Rule sets load .srs files by relative path.
        /// </summary>
        public static readonly string ConfTemp = @"
{
  ""log"": {
    ""level"": ""error"",
    ""timestamp"": true
  },
  ""dns"": {
    ""servers"": [
      {
        ""tag"": ""remote"",
        ""address"": ""tcp://8.8.8.8"",
        ""detour"": ""proxy""
      },
      {
        ""tag"": ""local"",
        ""address"": ""223.5.5.5"",
        ""detour"": ""direct""
      },
      {
        ""tag"": ""block"",
        ""address"": ""rcode://success""
      },
      {
        ""tag"": ""local_local"",
        ""address"": ""223.5.5.5"",
        ""detour"": ""direct""
      }
    ],
    ""rules"": [
     {
        ""server"": ""local"",
        ""rule_set"": [
          ""geosite-geolocation-cn""
        ]
      },
      {
        ""server"": ""block"",
        ""rule_set"": [
          ""geosite-category-ads-all""
        ]
      },
     {
        ""server"": ""remote"",
        ""rule_set"": [
          ""geosite-geolocation-!cn""
        ]
      },
      {
        ""outbound"": ""any"",
        ""server"": ""local_local""
      }
    ]
  },
  ""inbounds"": [
    {
      ""type"": ""http"",
      ""tag"": ""http-in"",
      ""listen"": ""127.0.0.1"",
      ""listen_port"": $HttpPort,
      ""set_system_proxy"":$IsSysProxy
    },
    {
          ""type"": ""socks"",
          ""tag"": ""socks-in"",
          ""listen"": ""127.0.0.1"",
          ""listen_port"": $SocksPort
     }
 $TUNSwitch
  ],
  ""outbounds"": [
 $ProxyConf,
    {
      ""type"": ""direct"",
      ""tag"": ""direct""
    },
    {
      ""type"": ""block"",
      ""tag"": ""block""
    },
    {
      ""type"": ""dns"",
      ""tag"": ""dns_out""
    }
  ],
  ""route"": {
    ""auto_detect_interface"": true,
    ""rules"": [
     {
        ""outbound"": ""dns_out"",
        ""protocol"": [
          ""dns""
        ]
      },
      {
        ""outbound"": ""block"",
        ""network"": ""udp"",
        ""port"": [
          135,
          137,
          138,
          139,
          5353
        ]
      },
$RouteFilter
    ],
   ""rule_set"": [
      {
        ""tag"": ""geosite-geolocation-!cn"",
        ""type"": ""local"",
        ""format"": ""binary"",
        ""path"": ""geosite-geolocation-!cn.srs""
      },
     {
        ""tag"": ""geosite-geolocation-cn"",
        ""type"": ""local"",
        ""format"": ""binary"",
        ""path"": ""geosite-geolocation-cn.srs""
      },
     {
        ""tag"": ""geoip-cn"",
        ""type"": ""local"",
        ""format"": ""binary"",
        ""path"": ""geoip-cn.srs""
      },
      {
        ""tag"": ""geosite-category-ads-all"",
        ""type"": ""local"",
        ""format"": ""binary"",
        ""path"": ""geosite-category-ads-all.srs""
      }
    ]
     },
    ""experimental"":{
        ""cache_file"":{
            ""enabled"":true,
            ""path"":""$CachePath""
        }
        $ClashApi
    }
  }
            ";

        /// <summary>
        /// TUN inbound fragment for $TUNSwitch; its leading comma appends it after the socks
        /// inbound, and $TUNNAME still has to be replaced. Routing is automatic and strict, and
        /// sniffed destinations override the requested ones.
        /// </summary>
        public static readonly string TunTemp = @",{
          ""type"": ""tun"",
          ""tag"": ""tun-in"",
          ""interface_name"": ""$TUNNAME"",
          ""inet4_address"": ""172.19.0.1/30"",
          ""inet6_address"": ""fdfe:dcba:9876::1/126"",
          ""mtu"": 9000,
          ""auto_route"": true,
          ""strict_route"": true,
          ""sniff"": true,
          ""sniff_override_destination"": true
    }";
        /// <summary>
        /// Clash API fragment for $ClashApi; its leading comma places it after cache_file. The
        /// local $ApiPort is the kind of port VpnController polls through vpnService.ApiPort for
        /// traffic.
        /// </summary>
        public static readonly string ClashApi = @",
        ""clash_api"": {
             ""external_controller"": ""127.0.0.1:$ApiPort"",
              ""default_mode"": """"
         }";
        /// <summary>
        /// Fills $RouteFilter with rules over the template's own rule sets: ads are blocked, cn sites
        /// and addresses go direct, the rest goes through the proxy. It ends without a comma.
        /// </summary>
        public static readonly string RouteFilter = @"      {
        ""outbound"": ""block"",
        ""rule_set"": [
          ""geosite-category-ads-all""
        ]
      },
      {
        ""outbound"": ""direct"",
        ""rule_set"": [
          ""geosite-geolocation-cn"",
          ""geoip-cn""
        ]
      },
      {
        ""outbound"": ""proxy"",
        ""rule_set"": [
          ""geosite-geolocation-!cn""
        ]
      }";
    }
}
