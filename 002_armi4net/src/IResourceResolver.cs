/*
 * Decides a channel's resource request by reporting to the supplied IResolveResult.
 */
using System.Collections.Generic;

namespace armi4net

{
	public interface IResourceResolver
	{
		void onResolve(ICore core, IChannel channel, string strResource, List<string> vectorEncoding,
		               IResolveResult resolveResult);
	}
}
