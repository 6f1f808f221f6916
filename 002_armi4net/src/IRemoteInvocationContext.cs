/*
 * Bundles the ICore, incoming and outgoing packets, and connection of one invocation.
 */
namespace armi4net

{
	public interface IRemoteInvocationContext
	{
		ICore Core { get; }
		IPacket PacketIn { get; }
		IPacket PacketOut { get; }
		IConnection Connection { get; }
	}
}
