/*
 * A named packet encoding that creates outgoing packets and receivers and converts records to and
 * from bytes.
 */
namespace armi4net

{
	public interface IPacketProtocol
	{
		string Name { get; }

		IPacket createOutPacket(ICore theCore);
		IPacketReceiver createPacketReceiver(ICore theCore);

		void storeRecord(IRecord record, out byte[] arrayBytes);

		void loadRecord(IRecord record, byte[] arrayBytes);
	}
}
