/*
 * Chooses a connection factory for a channel's resource and encoding list, and for forwarding a
 * matching request and provide factory pair across two channels.
 */
using System.Collections.Generic;

namespace armi4net.Implementation

{
	internal interface IConnectionFactoryResolver
	{
		/// <summary>
		/// The factory comes back through the out parameter, while the ResourceResult is the return
		/// value.
		/// </summary>
		ResourceResult resolveConnectionFactory(IChannel remoteChannel,
		                                        string szResource, List<string> vectorEncoding,
		                                        out IConnectionFactory connectionFactory);

		void resolveForwardingConnectionFactory(IChannel requestChannel, string strResource, IChannel provideChannel,
		                                        out IConnectionFactory requestFactory,
		                                        out IConnectionFactory provideFactory);
	}
}
