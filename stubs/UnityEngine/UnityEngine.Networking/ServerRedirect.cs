// Part of the web stand-ins (UnityWebRequest, WWW and the browsers), no Unity type: the setting that points the product's host
// names at this machine. The host's --server URL sets it; a request for one of Hosts or a subdomain of it goes to Target
// instead, path and query kept, with the original host name in its Host header. Unset, nothing is redirected.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public static class ServerRedirect
    {
        // Where the requests go, e.g. http://127.0.0.1:5080; null: nowhere else.
        public static Uri Target { get; set; }

        // The product's host names (their subdomains go too).
        public static readonly List<string> Hosts = new List<string>();

        // The request for uri as it is sent: to Target when its host is one of Hosts, as it is otherwise.
        public static HttpRequestMessage Request(HttpMethod method, Uri uri)
        {
            if (Target == null || !Redirected(uri.Host))
                return new HttpRequestMessage(method, uri);
            var to = new UriBuilder(uri) { Scheme = Target.Scheme, Host = Target.Host, Port = Target.Port };
            var message = new HttpRequestMessage(method, to.Uri);
            message.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
            return message;
        }

        static bool Redirected(string host)
        {
            foreach (var name in Hosts)
                if (host.Equals(name, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }
    }
}
