/*
 * Provides the threading helpers used by the mocks. A run flag, guarded by a fair lock and its
 * condition, gates callbacks. Tasks based on MESBase or MockProcedureObject block under that lock
 * until the flag is set, so a test can hold callbacks back and then release them with activate.
 * Activate is called either directly or by a ThreadDelay after a delay, and ChainedThreadDelay
 * starts the next delay once its own has fired. State objects carry a copied status to the
 * callbacks, and a fixed pool of worker threads runs queued tasks in random order. Two callback
 * classes collect messages, and one of them also closes the session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Spring.Threading.Locks;
using log4net;
using RAPI = rapi4net.RAPI;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Holds a run flag that starts true, so waiters pass until reset clears it. Threads that wait
    /// must hold m_Lock, because the condition is bound to that lock.
    /// </summary>
    sealed class RunThreadState
    {
        private string m_Name;
        private bool m_run = true;
        /// <summary>
        /// The true argument makes the lock fair, so waiting threads get it in arrival order.
        /// </summary>
        internal ILock m_Lock = new ReentrantLock(true);
        internal ICondition m_Condition;

        internal RunThreadState(string name)
        {
            m_Condition = m_Lock.NewCondition();
        }

        internal void init()
        {
            m_run = true;
        }

        /// <summary>
        /// Sets the flag and wakes every waiter under the lock, so a waiter cannot miss the change
        /// between its check and its wait.
        /// </summary>
        internal void activate()
        {
            m_Lock.Lock();
            try
            {
                m_run = true;
                m_Condition.SignalAll();
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        internal bool getRun()
        {
            return m_run;
        }

        /// <summary>
        /// Writes without the lock. Waiters that check the flag afterwards block until the next
        /// activate.
        /// </summary>
        internal void reset()
        {
            m_run = false;
        }

        /// <summary>
        /// The caller must hold m_Lock. Interrupts are swallowed, so callers loop on their own
        /// condition after waking.
        /// </summary>
        internal void waitCatched()
        {
            try
            {
                m_Condition.Await();
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>
        /// Returns false on an interrupt; otherwise it returns the result of AwaitUntil.
        /// </summary>
        internal bool waituntilCatched(DateTime until)
        {
            try
            {
                return m_Condition.AwaitUntil(until);
            }
            catch (ThreadInterruptedException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Runs on its own thread, waits up to m_sleep milliseconds on the state's condition, and then
    /// calls activate on that state.
    /// </summary>
    class ThreadDelay
    {
        private RunThreadState m_rtstate;
        private int m_sleep;
        private Thread m_Thread;
        private bool m_bKeepRunning;

        internal ThreadDelay(RunThreadState state, int ms)
        {
            m_rtstate = state;
            m_sleep = ms;
        }

        private static readonly ILog logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public virtual void run()
        {
            if (m_sleep > 0)
            {
                // The deadline is fixed before taking the lock, so time spent waiting for the lock
                // counts toward the delay.
                DateTime until = DateTime.Now + TimeSpan.FromMilliseconds(m_sleep);

                m_rtstate.m_Lock.Lock();
                try
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("Will now sleep {0} milliseconds", m_sleep);
                    }
                    // This is a single wait, not a loop, so any signal on the condition (including
                    // the one from stop) ends the delay early, and activation happens anyway. A
                    // delay of zero or less skips the wait and activates at once.
                    m_rtstate.m_Condition.AwaitUntil(until);
                }
                catch (ThreadInterruptedException)
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.Warn("eek im interrupted?!");
                    }

                    // we dont care
                }
                finally
                {
                    m_rtstate.m_Lock.Unlock();
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("activation is NOW!");
                }
            }

            m_rtstate.activate();
        }

        internal void start()
        {
            m_Thread = new Thread(new ThreadStart(this.run));
            m_bKeepRunning = true;
            m_Thread.Start();
        }

        internal void join()
        {
            m_Thread.Join();
        }

        /// <summary>
        /// Signal wakes only one thread waiting on this condition, which may be a different waiter
        /// than this delay. The join then blocks until run has activated.
        /// </summary>
        internal void stop()
        {
            m_rtstate.m_Lock.Lock();
            m_bKeepRunning = false;

            m_rtstate.m_Condition.Signal();
            m_rtstate.m_Lock.Unlock();
            m_Thread.Join();
        }
    }

    /// <summary>
    /// After its own delay and activation, this starts m_Next on a new thread, so m_Next must not
    /// be null. Chaining gives activations one after another.
    /// </summary>
    class ChainedThreadDelay : ThreadDelay
    {
        ThreadDelay m_Next;

        private static readonly ILog logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ChainedThreadDelay(RunThreadState state, int ms, ThreadDelay next)
            : base(state, ms)
        {
            m_Next = next;
        }

        public override void run()
        {
            base.run();
            m_Next.start();
        }
    }

    class MockThreadObject
    {
        internal int m_requestNr;
        internal RAPI.Status m_Status = new RAPI.Status();

        /// <summary>
        /// The flags and the message list are copied into a new Status, so later additions to the
        /// source list do not reach the callback. The message objects themselves are shared.
        /// </summary>
        internal MockThreadObject(RAPI.Status status, int reqnr)
        {
            m_Status.flags = status.flags;
            foreach (RAPI.StatusMessage m in status.messages)
            {
                m_Status.messages.Add(m);
            }
            m_requestNr = reqnr;
        }
    }

    class MockDataThreadOnData : MockThreadObject
    {
        internal List<int> m_Elements = new List<int>();
        /// <summary>
        /// Holds the position of the block's first element within the set.
        /// </summary>
        internal int m_offset;

        public MockDataThreadOnData(RAPI.Status status, int reqnr, int offset)
            : base(status, reqnr)
        {
            m_offset = offset;
        }
    }

    class MESBase : MockThreadObject
    {
        internal RunThreadState m_rts;

        public MESBase(RAPI.Status status, int reqnr, RunThreadState rts)
            : base(status, reqnr)
        {
            m_rts = rts;
        }

        /// <summary>
        /// Blocks until the run flag is set. The lock is held across the loop because waitCatched
        /// waits on a condition bound to it.
        /// </summary>
        internal void getRun()
        {
            m_rts.m_Lock.Lock();
            while (!m_rts.getRun())
            {
                m_rts.waitCatched();
            }
            m_rts.m_Lock.Unlock();
        }
    }

    sealed class MESThreadSize : MESBase
    {
        internal int m_size;

        public MESThreadSize(RAPI.Status status, int reqnr, RunThreadState rts, int size)
            : base(status, reqnr, rts)
        {
            m_size = size;
        }
    }

    sealed class MESThreadOnElementNames : MESBase
    {
        internal List<string> m_strings = new List<string>();
        internal int m_totalLength;
        internal int m_offset;

        public MESThreadOnElementNames(RAPI.Status status, int reqnr, RunThreadState rts, int totalLength, int offset)
            : base(status, reqnr, rts)
        {
            m_totalLength = totalLength;
            m_offset = offset;
        }
    }

    sealed class MESThreadNewElements : MESBase
    {
        internal int[] m_newNumbers;

        public MESThreadNewElements(RAPI.Status status, int reqnr, RunThreadState rts, int size)
            : base(status, reqnr, rts)
        {
            m_newNumbers = new int[size];
        }
    }

    /// <summary>
    /// Holds one block of iterator results, with dimension tuple entries for each value. For
    /// example, size 4 and dimension 2 give 8 tuple entries and 4 values.
    /// </summary>
    sealed class MockIteratorBlock<T> : MockThreadObject
    {
        internal int[] m_Tuples;
        internal T[] m_Values;
        internal int m_SeqNr;

        internal MockIteratorBlock(RAPI.Status status, int reqnr, int seqnr, int size, int dimension)
            : base(status, reqnr)
        {
            m_Tuples = new int[size * dimension];
            m_Values = new T[size];
            m_SeqNr = seqnr;
        }
    }

    sealed class MockProcedureObject : MockThreadObject
    {
        internal RunThreadState m_rtstate;
        internal RAPI.IProcedureCallBack m_CallBack;
        internal int m_Result;
        internal int m_RequestNr;
        internal int m_Delay;
        internal bool m_bTerminate;
        internal bool m_bCancelled;

        private static readonly ILog logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The request number is stored both here and in the base field m_requestNr, and doFinish
        /// reports the base field.
        /// </summary>
        internal MockProcedureObject(RunThreadState rts, RAPI.IProcedureCallBack callBack, RAPI.Status state, int result, int delay, int requestNr) :
            base(state, requestNr)
        {
            m_rtstate = rts;
            m_CallBack = callBack;
            m_RequestNr = requestNr;
            m_Delay = delay;
            m_Result = result;
        }

        /// <summary>
        /// Sets the flag and wakes all waiters, so doFinish ends its delay early and reports
        /// cancellation instead of a result.
        /// </summary>
        internal void cancel()
        {
            m_rtstate.m_Lock.Lock();
            try
            {
                m_bCancelled = true;
                m_rtstate.m_Condition.SignalAll();
            }
            finally
            {
                m_rtstate.m_Lock.Unlock();
            }
        }

        private void terminate()
        {
            m_rtstate.m_Lock.Lock();
            try
            {
                m_bTerminate = true;
                m_rtstate.m_Condition.Signal();
            }
            finally
            {
                m_rtstate.m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Runs as a pool task. It first waits up to m_Delay milliseconds, and any signal cuts that
        /// wait short. It then blocks until the run flag, terminate or cancel is set. Cancel takes
        /// priority; terminate alone ends without any callback; otherwise the stored result and
        /// status are reported. For example, with delay 0 and the run flag cleared by reset, it
        /// waits until activate or cancel.
        /// </summary>
        public void doFinish(Object state)
        {
            if (m_Delay > 0)
            {
                DateTime until = DateTime.Now + TimeSpan.FromMilliseconds(m_Delay);

                m_rtstate.m_Lock.Lock();
                try
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("Will now sleep {0} milliseconds", m_Delay);
                    }
                    m_rtstate.m_Condition.AwaitUntil(until);
                }
                catch (ThreadInterruptedException)
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.Warn("eek im interrupted?!");
                    }

                    // we dont care
                }
                finally
                {
                    m_rtstate.m_Lock.Unlock();
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("activation is NOW!");
                }
            }

            m_rtstate.m_Lock.Lock();
            try
            {
                // The loop checks again after each wake, because waitCatched returns on interrupts
                // and on signals meant for other waiters.
                while (!m_rtstate.getRun() && !m_bTerminate && !m_bCancelled)
                {
                    m_rtstate.waitCatched();
                }
            }
            finally
            {
                m_rtstate.m_Lock.Unlock();
            }

            if (m_bCancelled)
            {
                m_CallBack.onProcedureCancelled(m_requestNr);
            }
            else
            {
                if (!m_bTerminate)
                {
                    m_CallBack.onProcedureFinished(m_requestNr, m_Result, m_Status);
                }
            }
        }
    }

    /// <summary>
    /// Runs a fixed number of worker threads. Each idle worker takes a random queued task, so tasks
    /// finish in no set order. Call start before tasks can run, and call stop to end the workers.
    /// </summary>
    class MockThreadPool
    {
        internal class Task
        {
            internal WaitCallback m_runner;
            internal Object m_state;

            internal Task(WaitCallback wcb, Object state)
            {
                m_runner = wcb;
                m_state = state;
            }
        }

        private class Work
        {
            private MockThreadPool m_Pool;
            private Thread m_Thread;
            private int m_myNr;

            internal Work(MockThreadPool pool, int nr)
            {
                m_Pool = pool;
                m_myNr = nr;
            }


            private static readonly ILog logger =
                LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            /// <summary>
            /// A null task means the pool was stopped. Exceptions are logged so that one failing
            /// task does not end the worker.
            /// </summary>
            public void run()
            {
                while (true)
                {
                    Task t = m_Pool.getTask();
                    if (t == null)
                    {
                        break;
                    }
                    else
                    {
                        try
                        {
                            t.m_runner(t.m_state);
                        }
                        catch (Exception e)
                        {
                            logger.Fatal("Work.run:", e);
                        }
                    }
                }
            }

            internal bool join(int ms)
            {
                return m_Thread.Join(ms);
            }

            internal void start()
            {
                m_Thread = new Thread(new ThreadStart(this.run));
                m_Thread.Name = "WorkerThread" + m_myNr;
                m_Thread.Start();
            }
        }

        private ILock m_Lock = new ReentrantLock(true);
        private ICondition m_Condition;
        private bool m_stopped;
        /// <summary>
        /// Counts workers blocked inside getTask. stop waits until this reaches zero.
        /// </summary>
        private int m_nWaitingThreads;
        private List<Work> m_Workers = new List<Work>();
        private List<Task> m_Tasks = new List<Task>();
        private Random m_muse = new Random();

        internal MockThreadPool(int maxThreads)
        {
            m_Condition = m_Lock.NewCondition();
            for (int i = 0; i < maxThreads; i++)
            {
                m_Workers.Add(new Work(this, i));
            }
        }

        internal void start()
        {
            foreach (Work w in m_Workers)
            {
                w.start();
            }
        }

        internal void addTask(WaitCallback wcb, Object state)
        {
            m_Lock.Lock();
            m_Tasks.Add(new Task(wcb, state));
            m_Condition.SignalAll();
            m_Lock.Unlock();
        }

        internal void addTasks(WaitCallback wcb, Object[] states)
        {
            m_Lock.Lock();
            foreach (Object state in states)
            {
                m_Tasks.Add(new Task(wcb, state));
            }
            m_Condition.SignalAll();
            m_Lock.Unlock();
        }

        /// <summary>
        /// Waits for a task or for stop. Once stopped, it returns null even if tasks remain, so
        /// those tasks never run. For example, with 3 tasks queued, Next(3) picks index 0, 1 or 2.
        /// </summary>
        internal Task getTask()
        {
            Task t;

            m_Lock.Lock();
            m_nWaitingThreads++;

            while (m_Tasks.Count == 0 && !m_stopped)
            {
                m_Condition.Await();
            }

            m_nWaitingThreads--;

            if (m_stopped)
            {
                // Wakes stop, which waits for the waiting count to reach zero, as well as other
                // workers.
                m_Condition.SignalAll();
                m_Lock.Unlock();
                return null;
            }

            int index = m_muse.Next(m_Tasks.Count);
            t = m_Tasks[index];
            m_Tasks.RemoveAt(index);

            m_Condition.SignalAll();
            m_Lock.Unlock();

            return t;
        }

        /// <summary>
        /// Sets the stop flag and waits until no worker is inside getTask. A worker busy with a
        /// task is not counted; it sees the flag on its next getTask. The method then joins every
        /// worker with a timeout of ms per try, and keeps retrying until all of them have ended.
        /// </summary>
        internal void stop(int ms)
        {
            m_Lock.Lock();
            m_stopped = true;
            m_Condition.SignalAll();
            while (m_nWaitingThreads > 0)
            {
                m_Condition.Await();
            }
            m_Lock.Unlock();

            while (m_Workers.Count > 0)
            {
                for (int i = m_Workers.Count - 1; i >= 0; i--)
                {
                    if (m_Workers[i].join(ms))
                    {
                        m_Workers.RemoveAt(i);
                    }
                }
            }
        }
    }

    /**
     * simply closes the session when messages are given. needed in the tests where
     * the error goes on the session and the session callback is not given.
     *
     * for this to work, the m_Ses variable needs to be set somehow.
     */
    class MockCallBackSessionClose : ICallBack
    {
        internal List<BravozaMessage> m_Messages = new List<BravozaMessage>();

        internal ISession m_Ses;

        internal MockCallBackSessionClose(ISession ses)
        {
            m_Ses = ses;
        }

        internal MockCallBackSessionClose()
        {
        }

        internal void setSession(ISession ses)
        {
            m_Ses = ses;
        }

        /// <summary>
        /// Records the messages first and then closes the session. m_Ses must have been set by the
        /// constructor or by setSession before this call.
        /// </summary>
        public void onMessages(IList<BravozaMessage> messages)
        {
            m_Messages.AddRange(messages);

            m_Ses.close();
        }
    }

    /// <summary>
    /// Only collects messages, so a test can inspect them afterwards.
    /// </summary>
    class MockUserCallBack : ICallBack
    {
        internal List<BravozaMessage> m_Messages = new List<BravozaMessage>();

        #region ICallBack Members

        public void onMessages(IList<BravozaMessage> messages)
        {
            m_Messages.AddRange(messages);
        }

        #endregion
    }
}
