// Replacement for Spring.Threading.Locks, which no package registry serves. It holds only the
// members the five parts call, built on .NET's own Monitor: a reentrant lock with any number of
// conditions, where a wait releases every hold of the lock and takes them back before it returns,
// and an interrupt surfaces as ThreadInterruptedException.
using System;
using System.Threading;

namespace Spring.Threading.Locks
{
    public interface ICondition
    {
        void Await();
        void AwaitUninterruptibly();
        /// <summary>Waits until signalled or until the deadline; false once the deadline has passed.</summary>
        bool AwaitUntil(DateTime deadline);
        void Signal();
        void SignalAll();
    }

    public interface ILock
    {
        void Lock();
        void Unlock();
        ICondition NewCondition();
    }

    public class ReentrantLock : ILock
    {
        private readonly object m_Sync = new object();
        private int m_Holds;

        /// <param name="fair">Monitor grants the lock in no fixed order; the flag is accepted and not used.</param>
        public ReentrantLock(bool fair)
        {
        }

        public bool IsHeldByCurrentThread
        {
            get { return Monitor.IsEntered(m_Sync); }
        }

        public void Lock()
        {
            Monitor.Enter(m_Sync);
            m_Holds++;
        }

        public void Unlock()
        {
            if (!Monitor.IsEntered(m_Sync)) {
                throw new SynchronizationLockException("Unlock by a thread that does not hold the lock");
            }
            m_Holds--;
            Monitor.Exit(m_Sync);
        }

        public ICondition NewCondition()
        {
            return new Condition(this);
        }

        private int releaseAll()
        {
            if (!Monitor.IsEntered(m_Sync)) {
                throw new SynchronizationLockException("Await by a thread that does not hold the lock");
            }
            int holds = m_Holds;
            m_Holds = 0;
            for (int i = 0; i < holds; i++) {
                Monitor.Exit(m_Sync);
            }
            return holds;
        }

        private void retake(int holds)
        {
            for (int i = 0; i < holds; i++) {
                Monitor.Enter(m_Sync);
            }
            m_Holds = holds;
        }

        private class Condition : ICondition
        {
            private readonly ReentrantLock m_Owner;
            // Waiters sleep on this object; a waiter takes it before it lets go of the lock, so a
            // signal given under the lock cannot slip between the release and the wait.
            private readonly object m_Waiters = new object();

            internal Condition(ReentrantLock owner)
            {
                m_Owner = owner;
            }

            // Waits for at most timeout ms (-1: no limit); true when woken before the timeout.
            private bool wait(int timeout, bool interruptible)
            {
                bool interrupted = false;
                bool woken;
                int holds;
                Monitor.Enter(m_Waiters);
                try {
                    holds = m_Owner.releaseAll();
                    while (true) {
                        try {
                            woken = Monitor.Wait(m_Waiters, timeout);
                            break;
                        }
                        catch (ThreadInterruptedException) {
                            if (interruptible) {
                                Monitor.Exit(m_Waiters);
                                m_Owner.retake(holds);
                                throw;
                            }
                            interrupted = true;
                        }
                    }
                }
                catch (SynchronizationLockException) {
                    Monitor.Exit(m_Waiters);
                    throw;
                }
                Monitor.Exit(m_Waiters);
                m_Owner.retake(holds);
                if (interrupted) {
                    Thread.CurrentThread.Interrupt();
                }
                return woken;
            }

            public void Await()
            {
                wait(Timeout.Infinite, true);
            }

            public void AwaitUninterruptibly()
            {
                wait(Timeout.Infinite, false);
            }

            public bool AwaitUntil(DateTime deadline)
            {
                DateTime now = deadline.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
                double ms = (deadline - now).TotalMilliseconds;
                if (ms <= 0) {
                    return false;
                }
                return wait((int)Math.Min(Math.Ceiling(ms), int.MaxValue - 1), true);
            }

            public void Signal()
            {
                lock (m_Waiters) {
                    Monitor.Pulse(m_Waiters);
                }
            }

            public void SignalAll()
            {
                lock (m_Waiters) {
                    Monitor.PulseAll(m_Waiters);
                }
            }
        }
    }
}
