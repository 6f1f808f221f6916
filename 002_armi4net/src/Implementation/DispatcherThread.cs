/*
 * Wraps one worker thread that repeatedly pops DispatchData from a shared PacketQueue and hands it
 * to its own DirectDispatch, so the packets are handled on this thread. The loop ends only when
 * pop returns false.
 */
namespace armi4net.Implementation
{
    using System.Threading;

    internal class DispatcherThread
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private Thread m_Thread;
		private DirectDispatch m_DirectDispatch;
		private PacketQueue m_PacketQueue;

		internal DispatcherThread(PacketQueue packetQueue, Core theCore)
		{
			m_Thread = null;
			m_DirectDispatch = new DirectDispatch( theCore );
			m_PacketQueue = packetQueue;
		}

		private void run()
		{
			if (logger.IsDebugEnabled)
				logger.Debug("enter run");
	
			while (true) {
				DispatchData dd;
				if(!(m_PacketQueue.pop(out dd) ))
					break;

				m_DirectDispatch.dispatch(dd.packet, dd.ctx, dd.di);
			}
			if (logger.IsDebugEnabled)
				logger.Debug("leave run");
		}


		internal void startProcessing()
		{
			if (logger.IsDebugEnabled)
				logger.Debug("Start Processing");

            m_Thread = new Thread(this.run);
			m_Thread.Start();

            if (logger.IsDebugEnabled)
                logger.Debug("Started Processing");
		}

		/// <summary>
		/// Join has no timeout, so this blocks until run has left its loop; the queue must be
		/// terminated first, as DispatcherPool.stopProcessing does. An interrupt while joining is
		/// logged and m_Thread stays set.
		/// </summary>
		internal void stopProcessing()
		{
			if (logger.IsDebugEnabled)
				logger.Debug("Stopping with processing");
			try
			{
				m_Thread.Join();
				m_Thread = null;
			}
            catch (ThreadInterruptedException ie)
            {
                if (logger.IsErrorEnabled)
                    logger.Error("StopProcessing", ie);
            }
			if (logger.IsDebugEnabled)
				logger.Debug("Stopped processing");
		}
	}
}
