/*
 * Request from IRemoteObject.createRequest, exposing an inserter for arguments and an execute
 * call.
 */
namespace armi4net

{
	public interface IRemoteRequest
	{
		IPacketInserter getPacketInserter();

		void execute();
	}
}
