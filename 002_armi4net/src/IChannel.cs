/*
 * Describes a channel with local and remote URIs, a write stream, close, and a replaceable
 * IChannelHandler.
 */
namespace armi4net

{
	public interface IChannel
	{
		string LocalURI { get; }
		string RemoteURI { get; }

		void close();

		IWriteDataStream WriteDataStream { get; }

		IChannelHandler ChannelHandler { get; set; }
	}
}
