/*
 * Server handle returned by ITransportProtocol.startChannelServer, exposing its local URI and a
 * close call.
 */
namespace armi4net

{
	public interface IChannelServer
	{
		string LocalURI { get; }

		void close();
	}
}
