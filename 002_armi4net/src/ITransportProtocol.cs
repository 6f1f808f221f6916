/*
 * A named transport that opens channels with a handler and starts channel servers with an
 * acceptor.
 */
namespace armi4net

{
	public interface ITransportProtocol
	{
		string Name { get; }

		IChannel openChannel(string URI, IChannelHandler channelHandler, string Options);

		IChannelServer startChannelServer(string URI, IChannelAcceptor connectionAcceptor, string Options);
	}
}
