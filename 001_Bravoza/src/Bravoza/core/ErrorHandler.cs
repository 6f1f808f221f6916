using System;
using System.Collections.Generic;
using System.Linq;
using rapi4net.RAPI;
using Spring.Threading.Locks;
using System.Threading;
using log4net;

/**
 * The ErrorHandler is used as a singleton per session.
 * It is a classic C++/java synchronisation object.
 * The errors are reported using exceptions.
 */
namespace Bravoza.core
{
    /// <summary>
    /// Error collection for one session: server and local messages are gathered under a fair
    /// reentrant lock, and waiting threads are signalled through m_Condition.
    /// </summary>
    internal class ErrorHandler
    {
        /**
         * Flags for effectively signaling / waiting for incoming messages.
         */
        internal const int SF_NO_ERROR = 0;
        internal const int SF_BRAVOZA_ERROR = 1;
        /// <summary>
        /// The values match what setStatus_nolock copies from the server status.flags, so any
        /// nonzero value counts as an error.
        /// </summary>
        internal const int SF_RAPI_ERROR = 2;

        /**
         * This object's session
         */
        internal Session m_Session;

        /**
         * This object's name in the server tree.
         */
        internal string m_Name;

        /**
         * For synchronized use by the Session.
         * a session lock resolves in the functions: lock() / unlock()
         */
        private ReentrantLock m_Lock = new ReentrantLock(true);

        /**
         * For synchronized use by the Session.
         */
        internal ICondition m_Condition;

        /**
         * Internal status flag defining a collected server side error message.
         * Using an int, not an enum to be thread safe with our polling.
         */
        internal int m_StatusFlag;

        /**
         * Stored messages from the server side, initially only containing communication / local errors
         */
        internal List<BravozaMessage> m_StoredMessageList = new List<BravozaMessage>();


        /**
         * Basic constructor.
         * @param session is the session this error handler belongs to.
         * @param name is the name used as prefix in messages.
         */
        internal ErrorHandler(Session session, string name)
        {
            m_Session = session; 
            // The condition belongs to m_Lock, so waitSafe and signal must run while holding that
            // lock.
            m_Condition = m_Lock.NewCondition();
            m_StatusFlag = 0;
            m_Name = name;
        }

        /**
         * Lock this error handler.
         */
        internal void dolock()
        {
            m_Lock.Lock();
        }
	    /**
	     * Release the lock held on this error handler.
	     */
        internal void doUnlock()
        {
            m_Lock.Unlock();
        }

        /**
         * Query if the current thread owns the lock.
         */
        internal bool LockIsHeldByCurrentThread
        {
            get
            {
                return m_Lock.IsHeldByCurrentThread;
            }
        }

        /**
         * Signal a waiting thread that we have something to say.
         */
        internal void signal()
        {
            // Signal requires the lock to be held by the caller.
            m_Condition.Signal();
        }

        /**
         * Destroy this error handler (used by subclasses)
         */
        internal virtual void dtor()
        {
        }

        internal void castError(string from, string to)
        {
            directError(BravozaMessageCode.AM_InvalidUse, "Cannot cast from '" + from + "' to '" + to + "'.");
        }

        internal void eGetInt(string valuetype)
        {
            castError(valuetype, "int");
        }

        internal void eSetInt(string valuetype)
        {
            castError("int", valuetype);
        }

        internal void eGetDouble(string valuetype)
        {
            castError(valuetype, "double");
        }

        internal void eSetDouble(string valuetype)
        {
            castError("double", valuetype);
        }

        internal void eGetString(string valuetype)
        {
            castError(valuetype, "String");
        }

        internal void eSetString(string valuetype)
        {
            castError("String", valuetype);
        }

        internal void eGetElement(string valuetype)
        {
            castError(valuetype, "Bravoza.IElement");
        }

        internal void eSetElement(string valuetype)
        {
            castError("Bravoza.IElement", valuetype);
        }

        internal void directError(BravozaMessageCode code, string message)
        {
            if(logger.IsErrorEnabled)
            {
                logger.ErrorFormat("{0}: directError({1})", m_Name, message);
            }

            List<BravozaMessage> ml = new List<BravozaMessage>();
            ml.Add(new BravozaMessage(code, String.Format("{0}: {1}", m_Name, message)));
            // Unlike localError, nothing is thrown; the message goes straight to the user callback
            // and execution continues.
            m_Session.getUserCallback().onMessages(ml);
        }

        internal void localError(BravozaMessageCode code, string message)
        {
            if (logger.IsErrorEnabled)
            {
                logger.ErrorFormat("{0}: localError({1})", m_Name, message);
            }

            InternalException ex = new InternalException();
            ex.addMessage(code, String.Format("{0}: {1}", m_Name, message));
            // Always throws; callers rely on this to stop before the code after the check.
            throw ex;
        }

        internal void storeLocalError(BravozaMessageCode code, string message)
        {
            if(logger.IsErrorEnabled)
            {
                logger.ErrorFormat("{0}: storeLocalError({1})", m_Name, message);
            }

            dolock();
            try
            {
                m_StoredMessageList.Add(new BravozaMessage(code, String.Format("{0}: {1}", m_Name, message)));
                // Stored local errors are flagged as SF_RAPI_ERROR so hasError reports them until
                // they are collected.
                m_StatusFlag = SF_RAPI_ERROR;
                m_Condition.SignalAll();
            }
            finally
            {
                doUnlock();
            }
        }

        internal void handleMessages()
        {
            tracer.Debug("handleMessages");

            dolock();
            // Unlocks before returning on every path; when messages exist, they are moved into the
            // exception before the lock is released and the exception thrown.
            if (m_StoredMessageList.Count == 0)
            {
                doUnlock();
                return;
            }
            m_StatusFlag = SF_NO_ERROR;
            // The exception is built from the list before Clear runs, so the thrown messages
            // survive the clear.
            InternalException ex = new InternalException(m_StoredMessageList);
            m_StoredMessageList.Clear();
            doUnlock();

            throw ex;
        }

        /**
         * Copy messages received from server to local BravozaMessage list
         * and throw them.
         */
        internal void handleStatus(Status status)
        {
            if(tracer.IsDebugEnabled)
            {
                tracer.Debug("handleStatus(status)");
            }

            dolock();
            // No messages means success even if flags are set; this method looks only at the
            // messages.
            if (status.messages.Count == 0)
            {
                doUnlock();
                return;
            }
            InternalException ex = new InternalException();
            try
            {
                foreach (StatusMessage message in status.messages)
                {
                    ex.addMessage( message.code, String.Format("{0}: {1}", m_Name, message.message));
                    logger.Error(message.message);
                }
            }
            finally
            {
                doUnlock();
            }
            // Thrown after unlocking, so the lock is never left held.
            throw ex;
        }

        /**
         * Append the stored messages to the given list and clear them.
         */
        internal void collectMessages(List<BravozaMessage> am)
        {
            dolock();

            m_StatusFlag = SF_NO_ERROR;
            // Copies the messages and empties the list, so each message is collected once.
            am.AddRange(m_StoredMessageList);
            m_StoredMessageList.Clear();

            doUnlock();
        }

        /**
         * Copies messages into this Error Handler and signals all that have something to say.
         * @param status is the Status object, to be received from server.
         * @returns true if there wasn't an error.
         */
        internal bool setStatus(Status status)
        {
            dolock();

            bool b = false;
            try
            {
                // Wrapped in try/finally so an exception from the copy still unlocks.
                b = setStatus_nolock(status);
            }
            finally
            {
               doUnlock();
            }
            return b;
        }

        /**
         * Copies messages into this Error Handler without locking and signals all that have something to say.
         * @param status is the Status object, to be received from server.
         * @returns reverse of the flags. So if flags are empty, true is returned.
         */
        internal bool setStatus_nolock(Status status)
        {
            if (status.messages.Count > 0)
            {
                if(tracer.IsDebugEnabled)
                {
                    tracer.Debug("setStatus_nolock - error");
                }

                foreach (StatusMessage message in status.messages)
                {
                    if(logger.IsErrorEnabled)
                    {
                        logger.Error(message.message);
                    }
                    m_StoredMessageList.Add(new BravozaMessage(message.code, string.Format("{0}: {1}", m_Name, message.message)));
                }

                // Flags are copied only together with messages; a status with flags and no
                // messages leaves m_StatusFlag unchanged but still returns false.
                if (status.flags != 0)
                {
                    m_StatusFlag = status.flags;
                }

                m_Condition.SignalAll();
            }

            // Returns true only when status.flags is 0, whether or not messages came in.
            return (status.flags == 0);
        }

        /**
         * Handle a communications exception.
         * this function does not return, it always throws.
         */
        internal void onException(BravozaMessageCode code, string funcname, Exception ex)
        {
            if(logger.IsErrorEnabled)
            {
                logger.ErrorFormat("Communication Exception: {0} ", ex.Message);
            }

            InternalException iex = new InternalException();
            iex.addMessage(new BravozaMessage(code, string.Format("{0}.{1}: {2}", m_Name, funcname, ex.Message)));
            throw iex;
        }

        /**
         * Call server functionality and process the returned status.
         */
        internal void safeCall(safeCaller call, string funcname)
        {
            Status status = new Status();
            status.flags = 0;
            try
            {
                // call server functionality with rapi status
                call(ref status);
            }
            catch (armi4net.TimeOutException timeout)
            {
                onException(BravozaMessageCode.AM_Communication, funcname, timeout);
            }
            catch (Exception ex)
            {
                onException(BravozaMessageCode.AM_General, funcname, ex);
            }

            // handle messages
            this.handleStatus(status);
        }

        /**
         * (Re)set this error handler to the 'no error' state.
         */
        internal void resetError()
        {
            if(tracer.IsDebugEnabled)
            {
                tracer.Debug("resetError");
            }
            dolock();
            try
            {
                // The list is cleared only when the flag shows an error; messages stored without
                // setting the flag are left in place.
                if (m_StatusFlag != SF_NO_ERROR)
                {
                    m_StatusFlag = SF_NO_ERROR;
                    m_StoredMessageList.Clear();
                }
            }
            finally
            {
                doUnlock();
            }
        }

        /**
         * Query if in a bad state ..
         */
        internal bool hasError()
        {
            // Read without the lock; m_StatusFlag is an int so it can be polled.
            return m_StatusFlag != SF_NO_ERROR;
        }

        /**
         * Basic wait / notify mechanism; needs to be locked
         */
        internal void waitSafe()
        {
            try
            {
                // The caller must hold the lock; Await releases it while waiting and takes it back
                // afterwards.
                m_Condition.Await();
            }
            catch (ThreadInterruptedException ex)
            {
                // On interrupt the lock is released before localError throws, so the caller must
                // not unlock again on that path.
                doUnlock();
                localError(BravozaMessageCode.AM_Internal, "unexpected interrupted exception: " + ex.Message);
            }
        }

        internal void handleException(InternalException ex)
        {
            // Passes the messages to the user callback instead of throwing them again.
            m_Session.getUserCallback().onMessages(ex.m_Messages);
        }

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    } // end ErrorHandler
}
