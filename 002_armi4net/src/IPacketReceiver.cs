/*
 * Takes in stream data and hands packets back through ref parameters with bool results.
 */
namespace armi4net

{
	public interface IPacketReceiver
	{
		bool receiveData(IReadDataStream inputChannel, ref IPacket firstPacket);

		bool receiveNextPacket(ref IPacket nextPacket);
	}
}
