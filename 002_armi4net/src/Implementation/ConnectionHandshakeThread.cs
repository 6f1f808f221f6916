using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using Spring.Threading.Locks;
using System.Threading;

namespace armi4net.Implementation
{
    /// <summary>
    /// This class implements a thread to accept an incoming request to access a resource by mapping the given
    /// URI to a factory object and defines how to create a new connection 
    /// The connections received from a channel factory are pending and given to the connection store when the
    /// nego phase is completed.
    /// this class implements a thread to process the connection handling for incoming resource requests
    /// </summary>
    internal class ConnectionHandshakeThread
    {
        #region MemberData

        private ILock m_Lock;
        private ICondition m_Cond;

        // log 4net
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // pointer to the connfactory resolver
        private IConnectionFactoryResolver m_ConnectionFactoryResolver;

        // the thread
        private Thread m_Thread;

        // set to true when thread should exit
        bool m_bTerminate;

        // the queued connection requests
        Queue<HandshakeData> m_Queue;

        // the map of pending handshake
        Dictionary<string, HandshakeData> m_mapPendingHandshake;

        // encapsulates a queued handshake data
        struct HandshakeData
        {
            /// <summary>
            /// The struct is copied by value, but the handshake and list it holds are references
            /// shared with the caller.
            /// </summary>
            internal PassiveConnectionHandshake handshake;
            internal string strResource;
            internal List<string> vectorEncodings;
        }

        #endregion // MemberData
        #region Memberfunctions

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionFactoryResolver">access to locate an instance of a connection factory</param>
        internal ConnectionHandshakeThread(IConnectionFactoryResolver connectionFactoryResolver)
        {
            m_Lock = new Spring.Threading.Locks.ReentrantLock(true);
            m_Cond = m_Lock.NewCondition();

            m_ConnectionFactoryResolver = connectionFactoryResolver;
            m_Queue = new Queue<HandshakeData>();
            m_mapPendingHandshake = new Dictionary<string, HandshakeData>();
            // True until startProcessing, so the worker loop exits at once if it is ever entered
            // without being started.
            m_bTerminate = true;
        }

        /// <summary>
        /// Starts the connection handshake processing
        /// </summary>
        internal void startProcessing()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("startProcessing");
            }
            m_Lock.Lock();
            try
            {
                // Only one worker thread is allowed; a second start throws until stopProcessing
                // has cleared m_Thread.
                if (m_Thread != null)
                {
                    throw new InternalException("Thread already running");
                }

                m_bTerminate = false;
                m_Thread = new Thread(run);
                m_Thread.Start();
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Stops the connection handshake processing
        /// </summary>
        internal void stopProcessing()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("stopProcessing");
            }
            m_Lock.Lock();
            try
            {
                if (m_Thread == null)
                {
                    throw new InternalException("Thread already stopped");
                }

                m_bTerminate = true;
                // Wakes the worker even when the queue is empty, so it can see m_bTerminate and
                // leave.
                m_Cond.Signal();
            }
            finally
            {
                m_Lock.Unlock();
            }

            try
            {
                // The join happens outside the lock, since the worker must take the lock again to
                // see the terminate flag and return.
                m_Thread.Join();
                m_Thread = null;
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("stopProcessing: ", e);
                }
            }
        }

        /// <summary>
        /// the thread
        /// </summary>
        void run()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("enter run");
            }
            m_Lock.Lock();
            try
            {
                while (true)
                {
                    // The condition is rechecked after every wakeup, since a signal does not
                    // guarantee a queued item.
                    while (!m_bTerminate && m_Queue.Count == 0)
                    {
                        m_Cond.AwaitUninterruptibly();
                    }

                    // Termination wins over queued items; requests still queued on stop are
                    // dropped without being handled.
                    if (m_bTerminate)
                        return;

                    if (m_Queue.Count > 0)
                    {
                        HandshakeData item = m_Queue.Dequeue();

                        // The lock is released while handling a request so queueRequest and
                        // stopProcessing are not blocked by a slow resolver; it is taken again
                        // before the loop rechecks its state.
                        m_Lock.Unlock();
                        try
                        {
                            handleRequest(item.handshake, item.strResource, item.vectorEncodings);
                        }
                        finally
                        {
                            m_Lock.Lock();
                        }
                    }
                }
            }
            finally
            {
                m_Lock.Unlock();
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("leave run");
                }
            }
        }

        /// <summary>
        /// handle a connection request
        /// </summary>
        /// <param name="pasvCnxNego">passive connection handshake where the request originated</param>
        /// <param name="strResource">resource</param>
        /// <param name="vectorEncodings">encodings</param>
        private void handleRequest(PassiveConnectionHandshake pasvCnxNego, string strResource, List<string> vectorEncodings)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("handleRequest");
            }
            try
            {
                IConnectionFactory out_connFactory = null;
                // The resolver decides the outcome: CE_NONE completes, CE_NOTCOMPLETED defers the
                // request under the cookie in strData, and any other code disconnects.
                ResourceResult connectionStatus = m_ConnectionFactoryResolver.resolveConnectionFactory(pasvCnxNego.getChannel(),
                                                    strResource, vectorEncodings, out out_connFactory);

                switch (connectionStatus.nCode)
                {
                    case ErrorDefine.CE_NONE:
                        pasvCnxNego.completeUseConnection(out_connFactory, connectionStatus.strData, strResource);
                        break;

                    case ErrorDefine.CE_NOTCOMPLETED:
                        {
                            HandshakeData pending = new HandshakeData();
                            pending.handshake = pasvCnxNego;
                            pending.strResource = strResource;
                            pending.vectorEncodings = vectorEncodings;

                            // Each cookie may identify only one pending handshake; a duplicate
                            // ends up in the catch below and disconnects this request.
                            if (m_mapPendingHandshake.ContainsKey(connectionStatus.strData))
                            {
                                throw new InternalException("handleRequest: cookie already present in map");
                            }

                            m_mapPendingHandshake.Add(connectionStatus.strData, pending);
                        }
                        break;

                    default:
                        pasvCnxNego.completeDisconnect(connectionStatus);
                        break;
                }
            }
            catch (Exception e)
            {
                ResourceResult temp = new ResourceResult(ErrorDefine.CE_INTERNALERROR, e.Message);
                pasvCnxNego.completeDisconnect(temp);
            }
        }

        /// <summary>
        /// queue a connection request
        /// </summary>
        /// <param name="pasvCnxNego"></param>
        /// <param name="strResource"></param>
        /// <param name="listEncoding"></param>
        internal void queueRequest(PassiveConnectionHandshake pasvCnxNego, 
                        string strResource, List<string> listEncoding)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("queueRequest");
            }
            // The request is filled in before taking the lock so the locked section only enqueues
            // and signals.
            HandshakeData add = new HandshakeData();
            add.strResource = strResource;
            add.vectorEncodings = listEncoding;
            add.handshake = pasvCnxNego;
            m_Lock.Lock();
            try
            {
                m_Queue.Enqueue(add);
                m_Cond.Signal();
            }
            finally
            {
                m_Lock.Unlock();
            }

        }
        #endregion // Public MEMBERFUNCTIONS
    }
}
