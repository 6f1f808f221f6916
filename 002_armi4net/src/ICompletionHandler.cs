/*
 * Receives the outcome of a request: complete is handed an IPacketExtractor, while the other four
 * methods each receive an error message, userException also an integer code.
 */
namespace armi4net

{
	public interface ICompletionHandler
	{
		void complete(IPacketExtractor pe);

		void timeOutException(string strErrorMessage);

		void remoteNullPointerException(string strErrorMessage);

		void remoteException(string strErrorMessage);

		void userException(int nErrorCode, string strErrorMessage);
	}
}
