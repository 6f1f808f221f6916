/*
 * Resolves every resource to one fixed URI, or rejects it with 404 when that URI is null, and
 * remembers the last requested resource name. Accepted requests are proxied with the caller's
 * encoding list and an empty agent id.
 */
using System.Collections.Generic;

namespace armi4net.Implementation.Tests
{
	class RedirectResourceResolver : IResourceResolver
	{
		private string m_strURI;

		internal string m_strRequestedResource;

		internal RedirectResourceResolver(string strURI)
		{
			m_strURI = strURI;
		}

		// IResourceResolver:

		public void onResolve(ICore core, IChannel channel, string strResource, List<string> vectorEncoding, IResolveResult resolveResult)
		{
			m_strRequestedResource = strResource;
			if (m_strURI == null)
			{
				resolveResult.reject(channel, 404, "resource not found");
				return;
			}

			resolveResult.acceptProxy(channel, 
													vectorEncoding, 
													m_strURI, 
													""); // strAgentId
		}
	}
}
