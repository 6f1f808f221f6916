/*
 * Internal dispatch services: completion-handler lookup by id, response and error packets by
 * response id, and packet queueing.
 */
namespace armi4net.Implementation

{
	internal interface IDispatchContext
	{
		IInternalCompletionHandler retrieveCompletionHandler(int completionHandlerId);
		IPacket createResponsePacket(int responseId);
		void sendErrorPacket(int responseId, int nErrorCode, string strMessage);

		IConnection Connection { get; }
		void enqueue(IPacket packet);
	}
}
