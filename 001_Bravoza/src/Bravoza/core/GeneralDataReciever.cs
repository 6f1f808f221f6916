using log4net;
using System;
using System.Threading;

namespace Bravoza.core
{
    /// <summary>
    /// A message listener class for internal use not visible outside the Session
    /// component.  It is responsible for listening to the connectin with the
    /// BRAVOZA process being driven.  This object is used when sending data to
    /// the BRAVOZA process via <cref>Driver::OpenConnection()</cref> (when a single
    /// value or data exchange object is sent) as well as with data
    /// exchanges from within BRAVOZA.
    /// </summary>
    internal abstract class GeneralDataReciever : ErrorHandler
    {
        /// <summary>
        /// The "trace." prefix lets this logger be configured apart from the class's ordinary
        /// logging.
        /// </summary>
        private static readonly ILog tracer = LogManager.GetLogger(
                "trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Provides the condition check for the monitorCondition. As soon as this methods returns <code>true</code>, the
        ///  waitForData is stopped. 
        /// </summary>
        /// <returns>true if the data is received, false otherwise </returns>
        internal abstract bool dataReceived();

        /// <summary>
        /// Creates a new dataReceiver class for the specified session.
        /// </summary>
        /// <param name="session"> The session this receiver is responsible for. </param>
        /// <param name="name"> the name (used for debug messages) </param>
        internal GeneralDataReciever(Session session, string name) : base(session, name)
        {
        }

        /// <summary>
        /// A method called by {@see @waitForData if a timeout occurs beofre the conditions has changed (in AsyncDataReceiver especially
        /// important as it removes the callback in this case}l}
        /// </summary>
        internal virtual void onTimeOut()
        {

        }

        /// <summary>waits for data (which is specified by {@see dataReceived } </summary>
        /// <param name="timeout"></param>
        /// <param name="waitingFor"></param>
        internal void waitForData(int timeout, String waitingFor)
        {
            // The deadline is fixed once before the loop, so repeated wake-ups never extend the
            // total wait; a timeout of 5000 means the wait ends 5 seconds after entry, however
            // many signals arrive.
            DateTime clock =
                    DateTime.Now + TimeSpan.FromMilliseconds(timeout);

            // The lock is held while the conditions are checked; awaiting on m_Condition gives it
            // up while blocked and takes it back on waking.
            dolock();
            // Each wake-up re-checks both conditions, because a signal may concern other data or
            // arrive without any change.
            while (true)
            {
                // Errors already received are checked before the data, so they are reported even
                // if the awaited data has also arrived.
                if (hasError())
                {
                    doUnlock();
                    handleMessages();
                }
                if (dataReceived())
                {
                    doUnlock();
                    return;
                }
                try
                {
                    if (tracer.IsDebugEnabled)
                    {
                        tracer.DebugFormat("waiting for {0} (timeout = {1}) (unlocking)", waitingFor, timeout);
                    }
                    // A false result means the deadline passed without a signal.
                    if (!m_Condition.AwaitUntil(clock))
                    {
                        // onTimeOut runs while the lock is still held, before the communication
                        // error is raised.
                        onTimeOut();
                        doUnlock();
                        localError(BravozaMessageCode.AM_Communication,
                                "Timeout while waiting for " + waitingFor + ".");
                    }
                }
                catch (ThreadInterruptedException e)
                {
                    doUnlock();
                    localError(BravozaMessageCode.AM_Internal,
                            "unexpected intertupted exception: " + e.Message);
                }
            }
        }
    }
}
