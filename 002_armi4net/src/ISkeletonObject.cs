/*
 * Hosted IObject that takes method calls as packets: notifyPacket only receives an extractor,
 * while invokePacket also gets an inserter for the reply.
 */
namespace armi4net

{
	public interface ISkeletonObject : IObject
	{
		void deactivate();

		ICore getCore();

		bool hasValidObjectID();

		void notifyPacket(int methodId, IPacketExtractor pe);

		void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi);

		void setLocalObjectId(int objId, ICore core);
	}
}
