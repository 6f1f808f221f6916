using Spring.Threading.Locks;
using System.Collections.Generic;

namespace armi4net.Implementation {
	/// <summary>Queue for <code>DispatchDatas</code> </summary>
	internal class PacketQueue {

		  private readonly ILock m_Lock;

		  private readonly ICondition m_Cond;

		  private bool m_bTerminate;

		  private readonly Queue<DispatchData> m_Queue;

          /// <summary>
          /// Blocking FIFO of DispatchData shared between producer and consumer threads;
          /// termination is sticky and makes every pop return false.
          /// </summary>
          internal PacketQueue() {
		    m_Lock = new ReentrantLock(true);
		    m_Cond = m_Lock.NewCondition();
              m_bTerminate = false;
              m_Queue = new Queue<DispatchData>();
		  }

		  /// <summary>push another packet to the end of the queue </summary>
		  /// <param name="packet"> packet to push </param>
          /// <param name="dispatchContext"> dispatch context corresponding to the packet </param>
		  internal void push(IPacket packet, IDispatchContext dispatchContext) {
              push(new DispatchData(packet,dispatchContext));
		  }

		internal void push(DispatchData d) {
			if (logger.IsDebugEnabled) {
				logger.Debug("push");
			}
			m_Lock.Lock();
			try {
				m_Queue.Enqueue(d);
				// Signal wakes a single waiting consumer because one item can satisfy only one
				// pop.
				m_Cond.Signal();
			} finally {
				m_Lock.Unlock();
			}
		}

		/// <summary>pop the next packet from the queue the call blocks, until a packet is available </summary>
		/// <returns>
		///         <code>true</code> if a packet was popped or <code>false</code> if queue terminates </returns>
		internal bool pop(out DispatchData d) {
			if (logger.IsDebugEnabled) {
				logger.Debug("pop");
			}
			d = null;
			// Fast unlocked exit once terminated; the flag is checked again under the lock because
			// it can change meanwhile.
			if (m_bTerminate) {
				return false;
			}
			m_Lock.Lock();
			try {
				while (!m_bTerminate && m_Queue.Count == 0) {
					// Uninterruptible wait, so only a push or terminate ends the loop;
					// Thread.Interrupt does not.
					m_Cond.AwaitUninterruptibly();
				}

				// Termination wins over queued items: remaining packets are left in the queue, not
				// returned.
				if (m_bTerminate) {
					return false;
				}

				d = m_Queue.Dequeue();
			} finally {
				m_Lock.Unlock();
			}
			return true;
		}

		  /// <summary>let <code>pop</code> return </summary>
		  internal void terminate() {
			  if (logger.IsDebugEnabled) {
				  logger.Debug("terminate");
			  }

			  m_Lock.Lock();
			  try {
				  m_bTerminate = true;
				  // SignalAll, since every blocked consumer must see the flag and return false.
				  m_Cond.SignalAll();
			  } finally {
				  m_Lock.Unlock();
			  }
		  }

          // members
          /// <summary>classname for logging purposes</summary>
          private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}

}
