/*
 * Records the argument of the last hello call and lets a test block until one has arrived. hello
 * stores the name under the fair lock and signals the condition. waitHelloCalled waits on that
 * same condition until m_strInput is non-null or the timeout passes, and returns false on timeout.
 */
using System;
using armi4net.HelloWorld;
using Spring.Threading.Locks;
using log4net;

namespace armi4net.Implementation.Tests
{
	class HelloClientImpl : HelloClientSkeleton
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// monitor object
		private ILock m_Lock;
		private ICondition m_Cond;

		internal string m_strInput;

		internal HelloClientImpl()
		{
			if (logger.IsDebugEnabled) logger.Debug("ctor");
			m_Lock = new ReentrantLock(true);
			m_Cond = m_Lock.NewCondition();
			m_strInput = null;
		}

		//IHelloClient:

		public override void hello(string name)
		{
			if (logger.IsDebugEnabled) logger.Debug("hello");

			m_Lock.Lock();
			try
			{
				m_strInput = name;
				m_Cond.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		internal bool waitHelloCalled(int msTimeout)
		{
			if (logger.IsDebugEnabled) logger.Debug("waitHelloCalled");

			bool ok = false;

			m_Lock.Lock();
			try
			{
				TimeSpan ts = TimeSpan.FromMilliseconds(msTimeout);
				DateTime until = DateTime.Now + ts;
				try
				{
					// Checking before waiting catches a hello that arrived earlier. Since
					// m_strInput is never reset, every later wait also returns true at once, while
					// a hello(null) never counts as received.
					ok = (m_strInput != null);
					while (!ok && m_Cond.AwaitUntil(until))
					{
						ok = (m_strInput != null);
					}
				}
				catch (System.Threading.ThreadInterruptedException ti)
				{
					if (logger.IsWarnEnabled) logger.Warn("waitHelloCalled", ti);
				}
			}
			finally
			{
				m_Lock.Unlock();
			}

			return ok;
		}
	}
}
