/*
 * Queues outgoing messages and sends them from one worker thread to a remote listener, at most
 * messagesPerSecond, with at most maxQueueSize messages pending. submit enqueues under a fair lock
 * and signals a condition. The worker waits on that condition until the next send slot and then
 * until a message is present, sends one, and schedules the next slot. stop can first wait for the
 * queue to drain, then clears the run flag, wakes all waiters and joins the worker. start must
 * come before submit, which otherwise throws.
 */
using log4net;
using proarmiapi.Api;
using Spring.Threading;
using Spring.Threading.Locks;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace com.bravoza.pro.api.impl
{
    class ThrottledMessageSender
    {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        ILock mtxState = new ReentrantLock(true);
        IMessageListenerService remote;
        ICondition cvState;
        Queue<ThrottledMessageSender.Payload> payloadQueue = new Queue<ThrottledMessageSender.Payload>();
        bool keepRunning = false;
        Thread threadMsgSender = null;
        /// <summary>
        /// maxQueueSize and messagesPerSecond are conservative default settings
        /// </summary>
        private static int maxQueueSize = 100; // max 100 messages per queue 
        /// <summary>
        /// At 20 per second the gap between sends is 1000 / 20 = 50 ms.
        /// </summary>
        private static int messagesPerSecond = 20; // max 20 message per second per queue

        internal ThrottledMessageSender()
        {
            cvState = mtxState.NewCondition();
        }

        internal void start(IMessageListenerService msgListenerService )
        {
            logger.Debug("starting message flusher thread");
            remote = msgListenerService;

            threadMsgSender = new Thread(new ThreadStart(run));
            keepRunning = true;
            // Messages left from an earlier run are dropped.
            payloadQueue.Clear();
            threadMsgSender.Start();
        }

        internal void stop()
        {
            stop(true, 1000);
        }

        internal void stop(bool flushMessagesFirst, int msWaitForMessagFlush)
        {
            logger.Debug("stopping message flusher thread");
            mtxState.Lock();
            try
            {
                if (flushMessagesFirst)
                {
                    // The deadline is now plus the given wait, for example 1000 ms from the
                    // no-argument stop.
                    DateTime t_end = DateTime.Now;
                    t_end += new TimeSpan(0, 0, 0, 0, msWaitForMessagFlush);
                    bool fait_accompli = true;
                    // The worker signals after every send, so this wakes and re-checks the count;
                    // AwaitUntil returns false once the deadline passes, which ends the wait.
                    while (0 < payloadQueue.Count & fait_accompli)
                    {
                        fait_accompli = cvState.AwaitUntil(t_end);
                    }
                }
                if (0 < payloadQueue.Count)
                {
                    logger.Warn("stop: there are still messages in the queue, they will NOT be transmitted");
                }

                // Messages still queued after the drain or timeout are discarded.
                keepRunning = false;
                cvState.SignalAll(); // signal anyone waiting for cvState, command shutdown
            }
            finally
            {
                mtxState.Unlock();
            }

            // Joined outside the lock because the worker needs the lock to see the cleared flag
            // and exit.
            if (null != threadMsgSender)
            {
                threadMsgSender.Join();
            }

            // Cleared only after the worker has ended, so no send can still be using it.
            remote = null;
        }

        internal void submit(string ticket, MessageData msgData)
        {
            mtxState.Lock();
            try
            {
                if (keepRunning)
                {
                    // Example: with 100 messages pending, the 101st submit throws and the caller
                    // must handle it.
                    if (this.payloadQueue.Count >= maxQueueSize)
                    {
                        throw new RuntimeException("message queue overflow");
                    }
                    payloadQueue.Enqueue(new Payload(ticket, msgData));
                    cvState.SignalAll();
                }
                else
                {
                    throw new RuntimeException("MessageSender not active");
                }
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        void run()
        {
            TimeSpan msDelay_between_writes = new TimeSpan(0, 0, 0, 0, 1000 / messagesPerSecond);
            // The first slot is placed in the past so the first message goes out without delay.
            DateTime t_LastWrite = DateTime.Now - msDelay_between_writes;   // t_LastWrite = sufficiently long ago
            mtxState.Lock();
            try
            {
                while (keepRunning)
                {
                    try
                    {
                        // AwaitUntil returns true when woken early, for example by submit; the
                        // loop then waits again for the same slot. It returns false once the slot
                        // time is reached, and the send path follows.
                        if (!cvState.AwaitUntil(t_LastWrite))
                        {
                            // the delay since the last write has elapsed
                            // wait for at least one message
                            while (0 == payloadQueue.Count && keepRunning)
                            {
                                // Releases the lock while waiting, until submit or stop signals.
                                cvState.AwaitUninterruptibly();
                            }
                            // We have at least one message, 
                            // and sufficient time has passed since the last one
                            // proceed
                            if (keepRunning)
                            {
                                // The send runs while the lock is held, so submit calls wait until
                                // the remote call returns.
                                sendMessage(payloadQueue.Dequeue());
                                cvState.SignalAll();
                                // The next slot is one gap after this send finishes, for example
                                // 50 ms later.
                                t_LastWrite = DateTime.Now + msDelay_between_writes;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and the loop keeps running until keepRunning is
                        // cleared.
                        logger.Error("run: ", e);
                    }
                }
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        /// <summary>
        /// Remote failures are logged and the message is dropped, so one failed send does not stop
        /// the worker.
        /// </summary>
        private void sendMessage(Payload payload)
        {
            try
            {
                remote.SendAsyncMessage(payload.ticket, payload.msgData);
            }
            catch (Exception e)
            {
                logger.Error("sendMessage: " + e.ToString());
            }
        }

        class Payload
        {
            public Payload(string _ticket, MessageData _msgData)
            {
                ticket = _ticket;
                msgData = _msgData;
            }
            public string ticket;
            public MessageData msgData;
        }
    }
}
