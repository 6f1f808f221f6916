/*
 * Callbacks for channel read, write, close and error events, plus a flag reporting pending data to
 * write.
 */
namespace armi4net

{
	public interface IChannelHandler
	{
		bool hasDataToWrite { get; }

		void onRead(IReadDataStream readDataStream);

		void onWrite(IWriteDataStream writeDataStream);

		void onClose();

		void onError();
	}
}
