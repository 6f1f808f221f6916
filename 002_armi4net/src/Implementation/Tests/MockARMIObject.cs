/*
 * Stands in for a remote object whose heartbeat succeeds a fixed number of times and then fails.
 * Both createRequest overloads ignore their arguments and return a request whose execute calls
 * heartbeat, so every request drives the same counter. The request's getPacketInserter throws
 * InvalidUseException, so only execute can be used.
 */
using log4net;

namespace armi4net.Implementation.Tests
{
	class MockARMIObject : IObject, IRemoteObject
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// parameters
		private int m_nHeartbeatCountBeforeFail;

		// volatile vars
		private int m_nHeartbeatCount;

		private class RemoteRequest : IRemoteRequest
		{
			private MockARMIObject m_Obj;

			internal RemoteRequest(MockARMIObject obj)
			{
				m_Obj = obj;
			}

			//IRemoteRequest:

			public IPacketInserter getPacketInserter()
			{
				throw new InvalidUseException("mock method"); // assert(false)
			}

			public void execute()
			{
				// synchronization will be done inside heartbeat()
				m_Obj.heartbeat();
			}
		}

		internal MockARMIObject(int nHeartbeatCountBeforeFail)
		{
			m_nHeartbeatCountBeforeFail = nHeartbeatCountBeforeFail;
		}

		// IObject:

		public int getLocalObjectId()
		{
			return 0;
		}

		public void heartbeat()
		{
			if (logger.IsDebugEnabled) logger.Debug("heartbeat: m_nHeartbeatCount=" + m_nHeartbeatCount + ", m_nHeartbeatCountBeforeFail=" + m_nHeartbeatCountBeforeFail);
			// Post-increment: with a limit of 2, calls one and two see 0 and 1 and pass, and the
			// third sees 2 and throws TimeOutException. Every later call throws too, because the
			// count keeps rising.
			if (m_nHeartbeatCount++ >= m_nHeartbeatCountBeforeFail)
			{
				throw new TimeOutException("heartbeat fails");
			}
		}


		public bool refersToSameObject(IObject otherObject)
		{
			return false;
		}

		// IRemoteObject:

		public IRemoteRequest createRequest(int methodId,
													  ICompletionHandler completionHandler,
													  int nTimeoutMs)
		{
			return new RemoteRequest(this);
		}

		public IRemoteRequest createRequest(int methodId,
													  ICompletionHandler completionHandler)
		{
			return new RemoteRequest(this);
		}

		public bool refersToSame(IRemoteObject remoteObject)
		{
			return false;
		}

		public IConnection getConnection()
		{
			return null;
		}
	}
}
