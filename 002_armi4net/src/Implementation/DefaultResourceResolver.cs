/*
 * Accepts a resource request only when the requested resource is the empty string, passing the
 * client's encoding list through unchanged. Any other resource is rejected with code 404 and a
 * message naming it.
 */
using System;
using System.Collections.Generic;
using armi4net;
using armi4net.net;

namespace armi4net.Implementation
{
	internal class DefaultResourceResolver : IResourceResolver
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// IResourceResolver Implementation

		public void onResolve(ICore core, IChannel channel, string strResource, 
			List<string> vectorEncoding, IResolveResult resolveResult)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("onResolve");

			if (!"".Equals(strResource))
			{
				resolveResult.reject(channel, 404, "resource '" + strResource + "' not found or accessible");
				return;
			}

			resolveResult.accept(channel, vectorEncoding);
		}
	}
}
