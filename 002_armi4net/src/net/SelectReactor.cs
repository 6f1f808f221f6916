/*
 * Runs one background thread that waits on sockets with Socket.Select and hands each subscriber
 * the events found ready on its socket. All shared state (the command queue, subscriber list,
 * socket map, failed list and running flag) is guarded by one fair ReentrantLock, which the loop
 * holds except during the Select call. A call from another thread queues a command and blocks on
 * m_condSubscribersChanged until the loop has run it. A call made on the reactor thread changes
 * the lists directly. Registering before startProcessing throws, and stopProcessing clears the
 * flag, wakes both conditions and joins the thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using log4net;
using Spring.Threading;
using Spring.Threading.Locks;

namespace armi4net.net
{
    /// <summary>
    /// Reactor pattern: a single select thread waits on the sockets of all
    /// registered subscribers and dispatches the activated events to them.
    /// Registering and unregistering from other threads is queued as a command
    /// and executed within the reactor thread.
    /// </summary>
    class SelectReactor
    {
		/// <summary>
		/// Queued request, consumed by run under the lock: bSubscribe true adds the subscriber and
		/// false removes it.
		/// </summary>
		private class CmdItem
		{
			public bool bSubscribe;

			public ISelectEventSubscriber subscriber;

			public CmdItem(bool b, ISelectEventSubscriber s)
			{
				bSubscribe = b;
				subscriber = s;
			}
		}

        private Thread m_Thread;

        /// <summary>
        /// Select timeout in microseconds, as Socket.Select expects; the default 20000 is 20 ms,
        /// the longest a queued command waits while the loop is inside Select.
        /// </summary>
        private int m_usSelectDelay;

		private bool m_bKeepRunning;

		private ILock m_Lock;

		/// <summary>
		/// Signalled when a command is queued or the reactor stops; the loop waits on it only while
		/// it has no subscribers.
		/// </summary>
		private ICondition m_condCmdAvailable;

		/// <summary>
		/// Signalled after queued commands run or a subscriber is dropped; threads in register and
		/// unregister wait on it.
		/// </summary>
		private ICondition m_condSubscribersChanged;

        private List<CmdItem> m_CmdList;
		/// <summary>
		/// Maps each subscribed Socket back to its subscriber, because Select reports sockets, not
		/// subscribers.
		/// </summary>
		private Hashtable m_Socket2Subscriber;

		private List<ISelectEventSubscriber> m_Subscribed;

		/// <summary>
		/// Subscribers whose queued add failed; register looks for its subscriber here to stop
		/// waiting and throw.
		/// </summary>
		private List<ISelectEventSubscriber> m_SubscribeFailed;
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		internal SelectReactor()
		{
			m_usSelectDelay = 20000;
			initThis();
		}

		internal SelectReactor(int usSelectDelay)
		{
			m_usSelectDelay = usSelectDelay;
			initThis();
		}

		private void initThis()
		{
			m_Thread = null;
			m_bKeepRunning = false;
			// True requests a fair lock, so waiting threads acquire it in arrival order.
			m_Lock = new ReentrantLock(true);
            m_condCmdAvailable = m_Lock.NewCondition();
            m_condSubscribersChanged = m_Lock.NewCondition();
			m_CmdList = new List<CmdItem>();
			m_Socket2Subscriber = new Hashtable();
			m_Subscribed = new List<ISelectEventSubscriber>();
			m_SubscribeFailed = new List<ISelectEventSubscriber>();
		}

		internal void startProcessing()
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("Start Processing");
			}
			m_Lock.Lock();
			try
			{
				m_bKeepRunning = true;
				m_Thread = new Thread(this.run);
				m_Thread.Start();
			}
			finally
			{
				m_Lock.Unlock();
			}
			if (logger.IsDebugEnabled)
			{
				logger.Debug("Started Processing");
			}
		}

		internal void stopProcessing()
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("Stopping with processing");
			}
			try
			{
				m_Lock.Lock();
				try
				{
					m_bKeepRunning = false;
                    // Wakes the loop if it is idle with no subscribers; a loop inside Select sees
                    // the cleared flag after its timeout.
                    m_condCmdAvailable.Signal();
                    // SignalAll releases every thread blocked in register or unregister, so none
                    // of them waits forever on a stopped reactor.
                    m_condSubscribersChanged.SignalAll();
				}
				finally
				{
					m_Lock.Unlock();
				}
				// Join runs only after unlocking, because the loop needs the lock to see the
				// cleared flag and leave.
				m_Thread.Join();
				m_Thread = null;
			}
			catch (Exception ex)
			{
				if (logger.IsErrorEnabled)
				{
					logger.Error("stopProcessing:", ex);
				}
			}
			if (logger.IsDebugEnabled)
			{
				logger.Debug("stopped processing");
			}
		}

		internal void registerSubscriber(ISelectEventSubscriber ses)
		{
			if (logger.IsDebugEnabled)
			{
                logger.Debug("register");
			}
			// On the reactor thread, waiting for a queued command would block the very loop that
			// runs it, so the subscriber is added directly and a failure throws.
			if (Thread.CurrentThread == m_Thread)
			{
				addSubscriber(ses, true);
				return;
			}
			bool bSubscribed = false;
			bool bFailed = false;
			m_Lock.Lock();
			try
			{
				m_CmdList.Add(new CmdItem(true, ses));
				m_condCmdAvailable.Signal();
				bSubscribed = m_Subscribed.Contains(ses);
				bFailed = m_SubscribeFailed.Contains(ses);
				// Waits until the loop has run the command; a subscriber that is already listed
				// counts as done at once.
				while (!(bSubscribed | bFailed) && m_bKeepRunning)
				{
                    m_condSubscribersChanged.AwaitUninterruptibly();
					bSubscribed = m_Subscribed.Contains(ses);
					bFailed = m_SubscribeFailed.Contains(ses);
				}
			}
			finally
			{
				m_Lock.Unlock();
			}
			if (bFailed)
			{
				// Removing the entry lets a later registration of the same subscriber wait afresh
				// instead of failing at once.
				m_SubscribeFailed.Remove(ses);
				throw new InternalException("unable to add new socket");
			}
			// Also throws when the reactor was never started or stopped during the wait.
			if (!m_bKeepRunning)
			{
				throw new InternalException("select reactor is no longer operational");
			}
		}

		internal void unregisterSubscriber(ISelectEventSubscriber ses)
		{
			if (logger.IsDebugEnabled)
			{
                logger.Debug("unregister");
			}
			if (Thread.CurrentThread == m_Thread)
			{
				removeSubscriber(ses);
				return;
			}
			m_Lock.Lock();
			try
			{
				m_CmdList.Add(new CmdItem(false, ses));
				m_condCmdAvailable.Signal();
				// Waits only while the subscriber is still listed, so for one that was never
				// subscribed this returns at once.
				while (m_Subscribed.Contains(ses) && m_bKeepRunning)
				{
                    m_condSubscribersChanged.AwaitUninterruptibly();
				}
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// bThrow chooses between throwing, for direct calls on the reactor thread, and recording
		/// the subscriber in m_SubscribeFailed, for a registrar waiting on a queued command.
		/// </summary>
		private void addSubscriber(ISelectEventSubscriber ses, bool bThrow)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("addSubscriber");
			}
			if (Thread.CurrentThread != m_Thread)
			{
				throw new InternalException("addSubscriber can only be called from within reactor thread");
			}
			ses.Reactor = this;
			try
			{
				m_Subscribed.Add(ses);
				// Hashtable.Add throws when the socket is already mapped, which turns a duplicate
				// subscription into a failure.
				m_Socket2Subscriber.Add(ses.Socket, ses);
			}
			catch (Exception ex)
			{
				if (logger.IsErrorEnabled)
				{
					logger.Error("addSubscriber:", ex);
				}
				if (bThrow)
				{
					throw new InternalException("unable to add IChannelEventSubscriber", ex);
				}
				m_SubscribeFailed.Add(ses);
			}
		}

		private void removeSubscriber(ISelectEventSubscriber ses)
		{
			if (logger.IsDebugEnabled)
			{
                logger.Debug("removeSubscriber");
			}
			if (Thread.CurrentThread != m_Thread)
			{
				throw new InternalException("removeSubscriber can only be called from within reactor thread");
			}
			ses.Reactor = null;
			m_Socket2Subscriber.Remove(ses.Socket);
			m_Subscribed.Remove(ses);
		}


        public int SubscriberCount
        {
            get
            {
                int num = -1;
                m_Lock.Lock();
                try
                {
                    num = m_Subscribed.Count;
                }
                finally
                {
                    m_Lock.Unlock();
                }
                return num;
            }
        }

		private void run()
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("enter run");
			}
			// The lists are reused on every pass; Select removes from each list the sockets that
			// are not ready, leaving only the ready ones.
			ArrayList readList = new ArrayList();
			ArrayList writeList = new ArrayList();
			ArrayList errorList = new ArrayList();
			Hashtable activatedEvents = new Hashtable();
			m_Lock.Lock();
			try
			{
				while (m_bKeepRunning)
				{
					if (m_CmdList.Count > 0)
					{
						foreach (CmdItem item in m_CmdList)
						{
							try
							{
								if (item.bSubscribe)
								{
									addSubscriber(item.subscriber, false);
								}
								else
								{
									removeSubscriber(item.subscriber);
								}
							}
							catch (Exception ex)
							{
								// An exception thrown before addSubscriber's own try block, for
								// example by the Reactor setter, still marks the subscriber as
								// failed, so its registrar stops waiting.
								if (item.bSubscribe)
								{
									m_SubscribeFailed.Add(item.subscriber);
								}
								if (logger.IsErrorEnabled)
								{
									logger.Error("exec cmd: ", ex);
								}
							}
						}
						m_CmdList.Clear();
						// Wakes every thread in register or unregister, and each rechecks the
						// lists for its own subscriber.
						m_condSubscribersChanged.SignalAll();
					}
					// With nothing to select on, the loop sleeps until a command or a stop
					// arrives; continue rechecks the flag and runs the commands first.
					if (m_Subscribed.Count == 0)
					{
                        m_condCmdAvailable.AwaitUninterruptibly();
						continue;
					}
					readList.Clear();
					writeList.Clear();
					errorList.Clear();
					foreach (ISelectEventSubscriber subscriber in m_Subscribed)
					{
						int events = 0;
						try
						{
							// If InterestingEvents throws, events stays 0 and the socket is still
							// watched for errors.
							events = subscriber.InterestingEvents;
						}
						catch (Exception ex)
						{
							if (logger.IsErrorEnabled)
							{
								logger.Error("InterestingEvents: ", ex);
							}
						}
						if ((events & SelectEvent.Read) == SelectEvent.Read)
						{
							readList.Add(subscriber.Socket);
						}
						if ((events & SelectEvent.Write) == SelectEvent.Write)
						{
							writeList.Add(subscriber.Socket);
						}
						// Every socket goes into the error list, so errors are reported even
						// without read or write interest.
						errorList.Add(subscriber.Socket);
					}
					// The lock is released for the blocking Select so other threads can queue
					// commands; those commands run on the next pass.
					m_Lock.Unlock();
					try
					{
						Socket.Select(readList, writeList, errorList, m_usSelectDelay);
					}
					catch (Exception ex)
					{
						if (logger.IsErrorEnabled)
						{
							logger.Error("select: ", ex);
						}
						// Nothing is known to be ready when Select fails, so nothing is dispatched.
						readList.Clear();
						writeList.Clear();
						errorList.Clear();
					}
					finally
					{
						m_Lock.Lock();
					}
					// Merges the three ready lists into one bitmask per subscriber; for example, a
					// socket ready for both read and write gets Read|Write in a single
					// doActivatedEvents call.
					activatedEvents.Clear();
					foreach (Socket socket in readList)
					{
						ISelectEventSubscriber subscriber = (ISelectEventSubscriber)m_Socket2Subscriber[socket];
						int events = 0;
						if (activatedEvents.ContainsKey(subscriber))
						{
							events = (int)activatedEvents[subscriber];
						}
						events |= SelectEvent.Read;
						activatedEvents[subscriber] = events;
					}
					foreach (Socket socket in writeList)
					{
						ISelectEventSubscriber subscriber = (ISelectEventSubscriber)m_Socket2Subscriber[socket];
						int events = 0;
						if (activatedEvents.ContainsKey(subscriber))
						{
							events = (int)activatedEvents[subscriber];
						}
						events |= SelectEvent.Write;
						activatedEvents[subscriber] = events;
					}
					foreach (Socket socket in errorList)
					{
						ISelectEventSubscriber subscriber = (ISelectEventSubscriber)m_Socket2Subscriber[socket];
						int events = 0;
						if (activatedEvents.ContainsKey(subscriber))
						{
							events = (int)activatedEvents[subscriber];
						}
						events |= SelectEvent.Error;
						activatedEvents[subscriber] = events;
					}
					foreach (DictionaryEntry entry in activatedEvents)
					{
						ISelectEventSubscriber subscriber = (ISelectEventSubscriber)entry.Key;
						int events = (int)entry.Value;
						try
						{
							// A false result ends the subscriber: its socket is closed, it is
							// dropped from both collections, and waiting threads are woken. A
							// handler that throws is treated the same way.
							if (!subscriber.doActivatedEvents(events))
							{
								subscriber.Socket.Close();
								m_Socket2Subscriber.Remove(subscriber.Socket);
								m_Subscribed.Remove(subscriber);
								m_condSubscribersChanged.SignalAll();
							}
						}
						catch (Exception ex)
						{
							if (logger.IsErrorEnabled)
							{
								logger.Error("exception caught while dispatching SelectEvent", ex);
							}
							subscriber.Socket.Close();
							m_Socket2Subscriber.Remove(subscriber.Socket);
							m_Subscribed.Remove(subscriber);
							m_condSubscribersChanged.SignalAll();
						}
					}
				}
			}
			finally
			{
				m_Lock.Unlock();
			}
			if (logger.IsDebugEnabled)
			{
				logger.Debug("leave run");
			}
		}
    }
}
