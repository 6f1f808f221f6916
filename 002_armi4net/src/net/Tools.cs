/*
 * Converts between the library's URI values and IP addresses or endpoints for TCP. getHostIp takes
 * the allowed address families from the scheme: "tcp4" allows IPv4 only, "tcp6" IPv6 only, and any
 * other scheme both. It then parses a literal address, maps the local host's own name to loopback,
 * resolves any other DNS name to its first address of an allowed family, and returns a wildcard
 * only when binding with an empty host; every other case gives null. Uri2EndPoint turns that null
 * into InvalidUseException, and EndPoint2Uri goes the other way, writing the local host name for
 * wildcard bind addresses.
 */
using System;
using System.Net;

namespace armi4net.net
{
    class Tools
    {
        internal static URI resolveToIp(URI theConnectURI)
        {
            IPAddress ipaddress = getHostIp(theConnectURI);

            // Rebuilds the URI with the resolved address in place of the host name, keeping the
            // scheme, port, path and query.
            UriBuilder ub = new UriBuilder(theConnectURI.Scheme, ipaddress.ToString(), theConnectURI.Port,
                theConnectURI.PathAndQuery);
            URI resolvedURI = new URI(ub.Uri.ToString());
            return resolvedURI;
        }

        internal static IPEndPoint Uri2EndPoint(URI theURI)
        {
			return Uri2EndPoint(theURI, false);
        }

		internal static IPAddress getHostIp(URI theURI)
		{
			return getHostIp(theURI, false);
		}

		internal static IPAddress getHostIp(URI theURI, bool bForBind)
		{
			// The defaults are the IPv6 wildcard and loopback; "tcp4" switches them to the IPv4
			// ones.
			IPAddress theResult = IPAddress.IPv6Any;
			IPAddress theLoopback = IPAddress.IPv6Loopback;
			bool bIPv4 = true;
			bool bIPv6 = true;
			if (theURI.Scheme == "tcp4")
			{
				theResult = IPAddress.Any;
				theLoopback = IPAddress.Loopback;
				bIPv6 = false;
			}
			else if (theURI.Scheme == "tcp6")
			{
				bIPv4 = false;
			}
			switch (theURI.HostNameType)
			{
				case UriHostNameType.Unknown:
				case UriHostNameType.Basic:
					if (bForBind && theURI.DnsSafeHost.Length == 0)
					{
						return theResult;
					}
					break;
				case UriHostNameType.Dns:
					// fast path: handle use of node name for this host  
					if (theURI.DnsSafeHost == GetLocalHostName())
					{
						return theLoopback;
					}
					IPHostEntry entry = Dns.GetHostEntry(theURI.DnsSafeHost);
					if (null != entry && entry.AddressList.Length > 0)
					{
						// The first address of an allowed family wins, in the order DNS returned
						// them; if none matches, the result is null.
						foreach (IPAddress addr in entry.AddressList)
						{
							switch (addr.AddressFamily)
							{ 
								case System.Net.Sockets.AddressFamily.InterNetwork:
									if (bIPv4)
									{
										return addr;
									}
									break;
								case System.Net.Sockets.AddressFamily.InterNetworkV6:
									if (bIPv6)
									{
										return addr;
									}
									break;
							}      
						}
					}
					break;
				case UriHostNameType.IPv4:
				case UriHostNameType.IPv6:
					// Literal addresses are returned without checking them against the family the
					// scheme allows.
					return IPAddress.Parse(theURI.DnsSafeHost);
			}
			return null;
		}

        internal static IPEndPoint Uri2EndPoint(URI theURI, bool bForBind)
        {
            IPAddress ipaddr = getHostIp(theURI, bForBind);
            if (ipaddr == null)
            {
                throw new InvalidUseException("unable to resolve host '" + theURI.Host + "'");
            } 
            int iPort = 0;
            // A port that is not above 0 becomes 0, which lets the operating system pick a port
            // when binding.
            if (theURI.Port > 0)
            {
                iPort = theURI.Port;
            }
            return new IPEndPoint(ipaddr, iPort);
        }

        internal static URI EndPoint2Uri(IPEndPoint endPoint)
        {
			return EndPoint2Uri(endPoint, false);
        }

		internal static URI EndPoint2Uri(IPEndPoint endPoint, bool bForBind)
		{
			string strHost = "";
			// When binding, both the IPv4 and the IPv6 wildcard are published under the local host
			// name, since a wildcard address cannot be connected to.
			if (bForBind && (endPoint.Address.Equals(IPAddress.Any) || endPoint.Address.Equals(IPAddress.IPv6Any)))
			{
				strHost = GetLocalHostName();
			}
			else
			{
				strHost = endPoint.Address.ToString();
			}
			// The scheme is always plain "tcp", so a "tcp4" or "tcp6" origin is not carried over.
			UriBuilder ub = new UriBuilder("tcp", strHost, endPoint.Port);
			URI publishURI = new URI(ub.Uri.ToString());
			return publishURI;
		}

		private static string GetLocalHostName()
		{
			// Lowercased so it matches a host name taken from a URI in the comparison in
			// getHostIp.
			return Dns.GetHostName().ToLower();
		}
    }
}
