/*
 * Couples an ICore, extractor and inserter; commit writes the packet to an IWriteDataStream.
 */
namespace armi4net

{
	public interface IPacket
	{
		ICore Core { get; }
		IPacketExtractor PacketExtractor { get; }
		IPacketInserter PacketInserter { get; }

		void destroy();

		bool commit(IWriteDataStream writeDataStream);
	}
}
