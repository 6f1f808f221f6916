/*
 * Collects tuple values for a MultiDimView before they are sent to the wrapped data. Each tuple's
 * element numbers are appended flat to m_ElementNumbers, m_Dimension per tuple, while subclasses
 * keep the values in a parallel list. Memory is reserved from the session in doubling steps. flush
 * raises the session's active flush count, names the view as the current flusher, has the subclass
 * send the data and then clears it.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Bravoza.core
{
    internal abstract class BufferBase
    {
        internal const int START_STEP = 8;
        internal MultiDimView m_Parent;
        internal List<int> m_ElementNumbers = new List<int>();
        private static readonly ILog logger = LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected static readonly ILog tracer = LogManager.GetLogger("trace." +
        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        protected Session m_Session;
        protected int m_elReservedSize;
        /// <summary>
        /// Bytes counted per tuple, set by each subclass as 4 per element number plus the value
        /// size.
        /// </summary>
        protected int m_SingleSize;
        protected int m_Dimension;
        private int m_NextSize;

        internal BufferBase(MultiDimView data)
        {
            m_Parent = data;
            m_Session = m_Parent.m_Admin.Session;
            m_NextSize = START_STEP;
            m_Dimension = data.m_Dimension;
            m_Parent.m_Admin.registerBuffer(this);
        }


        internal abstract void clear();
        protected abstract int reservedSize();

        internal virtual void dtor()
        {
            // Also clears the view's link back to this buffer.
            m_Parent.m_Buffer = null;
            m_Parent = null;
            m_Session = null;
            m_ElementNumbers = null;
        }

        internal void flush(int requestNr, DateTime? timeout)
        {
            m_Session.increaseActiveFlushCount(timeout);
            m_Parent.m_Admin.setCurrentFlusher(m_Parent);
            doFlush(requestNr);
            clear();
        }

        internal abstract void doFlush(int requestNr);

        /// <summary>
        /// Negative entries are placeholders that index actualNumbers by their negation, so -3
        /// becomes actualNumbers[3]. Zero and positive entries are left alone.
        /// </summary>
        internal virtual void renumber(int[] actualNumbers)
        {
            for (int k = 0; k < m_ElementNumbers.Count; k++)
            {
                if (m_ElementNumbers[k] < 0)
                {
                    m_ElementNumbers[k] = actualNumbers[-m_ElementNumbers[k]];
                }
            }
        }

        /// <summary>
        /// Example: a 2-dimensional view with 6 element numbers holds 3 tuples.
        /// </summary>
        internal int getCard()
        {
            return m_ElementNumbers.Count / m_Parent.m_Dimension;
        }

        internal int getMemSizeInUse()
        {
            return m_SingleSize * getCard();
        }

        /// <summary>
        /// Passes the bytes currently in use (reservedSize) along with the request. If that is
        /// refused, the request is made again without them.
        /// </summary>
        private void reserve()
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: reserve {1} bytes memory",
                    m_Parent.m_LogName, m_SingleSize * m_NextSize);
            }
            if (!m_Session.reserveBuffer(reservedSize(),
            m_SingleSize * m_NextSize))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("{0}: reserve {1} bytes memory",
                        m_Parent.m_LogName, m_SingleSize * m_NextSize);
                }
                m_Session.reserveBuffer(m_SingleSize * m_NextSize);
            }

        }

        /// <summary>
        /// When the numbers reach the reserved count, it reserves m_SingleSize × step bytes,
        /// extends the count by step × m_Dimension numbers and doubles the step. Example for
        /// dimension 2 and 12 bytes per tuple: the first tuple reserves 96 bytes for 8 tuples, and
        /// the ninth reserves 192 more.
        /// </summary>
        protected void addTuple(ITuple tup)
        {
            if (m_ElementNumbers.Count >= m_elReservedSize)
            {
                reserve();
                m_elReservedSize += m_NextSize * m_Dimension;
                m_NextSize <<= 1;
            }
            BaseTuple t = (BaseTuple)tup;
            for (int d = 0; d < m_Dimension; d++)
            {
                m_ElementNumbers.Add(t.internalGetElement(d).ElementNr);
            }
        }

        internal void resetReserved()
        {
            m_elReservedSize = 0;
            m_NextSize = START_STEP;
        }

    }

}
