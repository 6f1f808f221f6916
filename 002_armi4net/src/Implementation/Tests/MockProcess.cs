using System.Threading;
using Spring.Threading.Locks;
using log4net;

namespace armi4net.Implementation.Tests
{
	/// <summary>
	///  Mock for the Process class that doesn't start a real system process.
	///  Instead, it starts a thread to run a core instance
	///  that is used as the new process.
	/// </summary>
	class MockProcess : System.Diagnostics.Process
	{
		static readonly log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		//Spring.Threading.Locks.ILock
		private ILock m_Lock;
		private ICondition m_Cond;

		private Thread m_Thread;

		private int m_ExitCode;
		// the environment of the child process
		private System.Collections.IDictionary m_Environment;

		/// <summary>
		/// The environment given here is passed to the core instance that runs in place of the
		/// child process.
		/// </summary>
		internal MockProcess(System.Collections.IDictionary env)
		{
			m_Lock = new ReentrantLock(true);
			m_Cond = m_Lock.NewCondition();

			m_Environment = env;
			m_Thread = null;
		}

		/// <summary>
		/// When disposing, stops and joins the thread and throws InternalException if no thread is running.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing) stopProcessing();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		internal void startProcessing()
		{
			if (logger.IsDebugEnabled) logger.Debug("startProcessing");

			m_Lock.Lock();
			try
			{
				// Only one thread is allowed per instance.
				if (m_Thread != null)
				{
					throw new InternalException("Thread already running");
				}
				m_Thread = new Thread(new ThreadStart(this.run));
				m_Thread.Start();
			}
			finally
			{
				m_Lock.Unlock();
			}

		}

		private void stopProcessing()
		{
			//-----------------

		   if (logger.IsDebugEnabled) logger.Debug("stopProcessing");

			m_Lock.Lock();
			try
			{
				if (m_Thread == null)
				{
					throw new InternalException("Thread already stopped");
				}

				m_Cond.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}

			//-----------------

			try
			{
				// Join waits until run returns. m_Thread is cleared only when the join succeeds,
				// so an interruption leaves it set.
				m_Thread.Join();
				m_Thread = null;
			}
			catch (ThreadInterruptedException ti)
			{
				if (logger.IsErrorEnabled) logger.Error("stopProcessing: ", ti);
			}
		}

		private void run()
		{
			if (logger.IsDebugEnabled) logger.Debug("run");

			ICore core = ARMI.createInstance(ARMI.createDefaultResourceResolver(), ARMI.createDefaultConfig(), this.m_Environment);
			MockSlaveProcess slvProc = new MockSlaveProcess();
			// core.run blocks until the core finishes; its result becomes the exit code.
			m_ExitCode = core.run(slvProc);
			//process termination
			slvProc = null;
			core.shutdown();
			core = null;
		}
	}
}
