/*
 * Builds an IBaseConnection over a channel for a packet protocol and resource, passive or active.
 */
namespace armi4net.Implementation

{
	internal interface IConnectionFactory
	{
		IBaseConnection createConnection(IChannel remoteChannel,
		                                 bool bPassiveConnection,
		                                 string strPacketProtocol,
		                                 string strResource);
	}
}
