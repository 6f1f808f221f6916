using System;
using rapi4net.RAPI;

namespace Bravoza.core
{
	/// <summary>
	/// Passes server shutdown on to the session.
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
			throw new NotImplementedException("public override void  onStatusMessage(Status status)");
		}

		public override void serverShutdown()
		{
			m_Session.serverShutdown();
		}
	}
}
