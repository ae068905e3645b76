/*
 * Holds two PAC script templates whose FindProxyForURL decides how each request leaves the
 * machine. The $HttpPort and $SockPort placeholders must be replaced with the local listener ports
 * before the script is used.
 */
using System;

namespace SolsaNix.ConfigTemp
{
    public class PACConfig
    {
        /// <summary>
        /// Sends every URL to the local HTTP proxy first, then the local SOCKS5 proxy, and goes
        /// direct only if both fail.
        /// </summary>
        public static readonly string ConfTemp = @"
   function FindProxyForURL(url, host) {
    return ""HTTP 127.0.0.1:$HttpPort;SOCKS5 127.0.0.1:$SockPort;DIRECT;"";
}";
        /// <summary>
        /// Goes direct for literal private, loopback and link-local addresses, for .localhost and
        /// .test hosts, and for localhost itself. For example, "a.test" yields ".test" and matches,
        /// while "test" has no dot, yields itself and does not match. All other hosts get the same
        /// chain as ConfTemp.
        /// </summary>
        public static readonly string ConfTemp2 = @"var directDomains = {
};


var localTlds = {
    "".localhost"": 1,
    "".test"": 1
};


var hasOwnProperty = Object.hasOwnProperty;

var isGlobal = false;



function isInDirectDomain(host) {
    return false;
    if (hasOwnProperty.call(directDomains, host)) {
        return true;
    }
    for (var domain in directDomains) {
        if (host.endsWith('.' + domain)) {
            return true;
        }
    }
    return false;
}


function isLocalTestDomain(domain) {
    // Chrome uses .test as testing gTLD.
    var tld = domain.substring(domain.lastIndexOf('.'));
    if (tld === domain) {
        return false;
    }
    return Object.hasOwnProperty.call(localTlds, tld);
}

function isPrivateIp(ip) {
    return /^(::f{4}:)?10\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})$/i.test(ip) ||
        /^(::f{4}:)?192\.168\.([0-9]{1,3})\.([0-9]{1,3})$/i.test(ip) ||
        /^(::f{4}:)?172\.(1[6-9]|2\d|30|31)\.([0-9]{1,3})\.([0-9]{1,3})$/i.test(ip) ||
        /^(::f{4}:)?127\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})$/i.test(ip) ||
        /^(::f{4}:)?169\.254\.([0-9]{1,3})\.([0-9]{1,3})$/i.test(ip) ||
        /^f[cd][0-9a-f]{2}:/i.test(ip) ||
        /^fe80:/i.test(ip) ||
        /^::1$/.test(ip) ||
        /^::$/.test(ip);
}

function FindProxyForURL(url, host) {

    if ((!isGlobal && isInDirectDomain(host))
        || isPrivateIp(host)
        || isLocalTestDomain(host)
        || host === 'localhost') {
        return ""DIRECT"";
    }
    return ""HTTP 127.0.0.1:$HttpPort;SOCKS5 127.0.0.1:$SockPort;DIRECT;"";
}";
    }
}
