using System;
using rapi4net.RAPI;

namespace Bravoza.core
{
	/// <summary>
	/// Passes server shutdown on to the session, and the engine's status messages to the user's callback.
	/// </summary>
	internal sealed class SessionCallBack:SessionCallbackSkeleton
	{
		Session m_Session;

		internal SessionCallBack(Session session)
		{
			m_Session= session;
		}

		public override void onStatusMessage(Status status)
		{
			// A message the engine pushes outside of any call goes to the user's callback.
			try
			{
				m_Session.m_ErrorHandler.handleStatus(status);
			}
			catch (InternalException ie)
			{
				m_Session.m_ErrorHandler.handleException(ie);
			}
		}

		public override void serverShutdown()
		{
			m_Session.serverShutdown();
		}
	}
}
