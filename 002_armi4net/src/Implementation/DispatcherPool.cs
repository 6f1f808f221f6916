/*
 * Moves incoming packets through two queues. dispatch pushes each packet with its context onto the
 * raw queue, and a PacketHandler is given both the raw and the processed queue. A fixed number of
 * DispatcherThreads pop from the processed queue and run DirectDispatch. startProcessing must run
 * before stopProcessing, which uses the packet handler it creates.
 */
namespace armi4net.Implementation
{
    using System.Collections.Generic;
    using armi4net.internals;

    internal class DispatcherPool
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private List<DispatcherThread> m_Dispatchers;
		private PacketHandler m_PacketHandler;
		private PacketQueue m_Raw;
		private PacketQueue m_Processed;

		internal DispatcherPool()
		{
            m_Dispatchers = new List<DispatcherThread>();  //List of DispatcherThreads
			m_Raw = new PacketQueue();
			m_Processed = new PacketQueue();
		}

		internal void startProcessing(Core theCore, int poolSize)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("startProcessing( " + poolSize + " )");
			
			for (int i = 0; i < poolSize; i++)
			{	
				m_Dispatchers.Add( new DispatcherThread(m_Processed, theCore) );
			}
			for(int i = 0; i < m_Dispatchers.Count; i++)
			{
				m_Dispatchers[i].startProcessing();
			}

			m_PacketHandler = new PacketHandler(m_Raw, m_Processed, theCore);
			m_PacketHandler.startProcessing();
		}

		internal void stopProcessing()
		{
			if (logger.IsDebugEnabled)
				logger.Debug("stopProcessing()");

			// The queues are terminated before the joins, because a dispatcher thread leaves its
			// loop only when pop returns false, and stopProcessing on each thread waits for that.
			m_Raw.terminate();
			m_Processed.terminate();

			m_PacketHandler.stopProcessing();
			m_PacketHandler = null;

			foreach(DispatcherThread dt in  m_Dispatchers)
			{
				dt.stopProcessing();
			}
			m_Dispatchers.Clear();
		}

		internal void dispatch(IPacket packet, IDispatchContext dispatchContext)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("dispatch");
			
			m_Raw.push(packet, dispatchContext);
		}
	}
}
