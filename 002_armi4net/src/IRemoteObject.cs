/*
 * Remote object handle that creates requests by method id, optionally with nTimeoutMs, and
 * compares identity with another handle.
 */
namespace armi4net

{
	public interface IRemoteObject
	{
		IRemoteRequest createRequest(int methodId, ICompletionHandler completionHandler, int nTimeoutMs);

		IRemoteRequest createRequest(int methodId, ICompletionHandler completionHandler);

		bool refersToSame(IRemoteObject remoteObject);
		int getLocalObjectId();

		IConnection getConnection();
	}
}
