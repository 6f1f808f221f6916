/*
 * Internal connection that also handles its channel's events and can shut down with optional
 * flushing.
 */
namespace armi4net.Implementation

{
	internal interface IBaseConnection : IConnection, IChannelHandler
	{
		void shutdown(bool bFlushMessagesFirst, int nFlushTimeout);
	}
}
