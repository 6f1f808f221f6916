/*
 * Hands out fixed-size ByteBuffers and takes them back, keeping returned ones on a stack so later
 * requests reuse them before new ones are allocated. alloc appends enough buffers to a caller's
 * list to hold a requested byte count and trims the last buffer's Limit to the exact total. free
 * pushes a whole list back onto the stack and empties that list. A fair reentrant lock guards the
 * stack and the counters shared between callers.
 */
namespace
	armi4net.binenc
{

	using System.Collections.Generic;

	using log4net;
	using Spring.Threading.Locks;
    using System.Reflection;

	/// <summary>
	/// Maintains a pool of free <c>ByteBuffers</c>s to avoid frequent reallocation of such.
	/// </summary>
    internal class ByteBufferPool
    {
        internal const int kDefaultBufferSize = 16384;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // 
        // stack of free byte buffers
        // 
        private Stack<ByteBuffer> m_freeList;
        /// <summary>
        /// Fair mode hands the lock to waiting threads in arrival order.
        /// </summary>
        private ILock m_Lock;
        private int m_nBufferSize;
        /// <summary>
        /// Statistics counters. The shown code only increments them.
        /// </summary>
        private int m_nAllocated;
        private int m_nReused;
        private int m_nFreed;

        internal ByteBufferPool(int nBufferSize)
        {
            m_Lock = new ReentrantLock(true);
            m_nBufferSize = nBufferSize;
            m_freeList = new Stack<ByteBuffer>();
            m_nAllocated = 0;
            m_nReused = 0;
            m_nFreed = 0;
        }

        private ByteBuffer allocBuf()
        {
            return new ByteBuffer(m_nBufferSize);
        }

        /// <summary>
        /// Appends buffers to byteBufferList without clearing what the list already holds. For
        /// example, with size 16384 and a request of 20000, nBlocks = 1 + 19999 / 16384 = 2, and
        /// nMatch = 32768 − 20000 = 12768. A request of 0 still yields one buffer, whose Limit
        /// becomes 0.
        /// </summary>
        internal void alloc(List<ByteBuffer> byteBufferList, int nMinimumTotalSize)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("alloc( ... , " + nMinimumTotalSize + " )");
            }
            m_Lock.Lock();
            try
            {
                // 
                // how many buffers do we need?
                // 
                int nBlocks = 1 + ((nMinimumTotalSize - 1) / m_nBufferSize);

                // 
                // how many bytes do we allocate too many or wanted?
                // 
                int nMatch = (nBlocks * m_nBufferSize) - nMinimumTotalSize;

                // 
                // how many blocks do we need to allocate ?
                // 
                int nReUse = m_freeList.Count;

                // Takes no more pooled buffers than needed; allocAppend supplies the shortfall.
                if (nReUse > nBlocks)
                    nReUse = nBlocks;

                nBlocks -= nReUse;

                // 
                // reuse blocks from free chain
                // 

                if (nReUse > 0)
                {
                    for (int i = 0; i < nReUse; i++)
                    {
                        ByteBuffer byteBuffer = m_freeList.Pop();
                        // Pooled buffers are cleared before being handed out again.
                        byteBuffer.Clear();
                        byteBufferList.Add(byteBuffer);
                    }

                    m_nReused += nReUse;
                }

                // 
                // allocate missing blocks 
                // 

                if (nBlocks > 0)
                    allocAppend(byteBufferList, nBlocks);

                // Both paths append, so the list's last element is the final buffer of this
                // request, even if the list was non-empty before.
                ByteBuffer lastByteBuffer = (ByteBuffer)byteBufferList[byteBufferList.Count - 1];

                // Trims the tail to the exact total: 16384 − 12768 = 3616, and 16384 + 3616 =
                // 20000.
                lastByteBuffer.Limit = lastByteBuffer.Capacity - nMatch;

            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Returns a single buffer without adding it to any list. A pooled one is cleared,
        /// otherwise a fresh one is created after the lock is released.
        /// </summary>
        internal ByteBuffer allocAppendOne()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("allocAppendOne()");
            }
            m_Lock.Lock();
            try
            {
                // 
                // reuse free ByteBuffer if any
                // 

                if (m_freeList.Count > 0)
                {
                    m_nReused++;
                    ByteBuffer byteBuffer = m_freeList.Pop();
                    byteBuffer.Clear();
                    return byteBuffer;
                }
            }
            finally
            {
                m_Lock.Unlock();
            }

            // 
            // allocate a new ByteBuffer
            // 

            m_nAllocated++;
            return allocBuf();
        }

        /// <summary>
        /// Takes ownership of every buffer in the list and empties the list, so the caller must not
        /// keep using those buffers. Buffer sizes are not checked.
        /// </summary>
        internal void free(List<ByteBuffer> byteBufferList)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("free(...)");
            }
            m_Lock.Lock();
            try
            {
                foreach (ByteBuffer byteBuffer in byteBufferList)
                {
                    // The stack is LIFO, so the most recently freed buffers are reused first.
                    m_freeList.Push(byteBuffer);
                }

                m_nFreed += byteBufferList.Count;
                byteBufferList.Clear();

            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        private void allocAppend(List<ByteBuffer> byteBufferList, int nBlocks)
        {
            for (int i = 0; i < nBlocks; i++)
            {
                byteBufferList.Add(allocBuf());
            }

            m_nAllocated += nBlocks;
        }
    }
}
