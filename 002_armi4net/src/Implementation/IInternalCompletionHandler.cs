/*
 * Internal completion outcome: completion with context, a raised error, or abandonment.
 */
namespace armi4net.Implementation

{
	internal interface IInternalCompletionHandler
	{
		void complete(RemoteInvocationContext ric);

		void raiseException(int nErrorCode, string strErrorMessage);

		void abandoned();
	}
}
