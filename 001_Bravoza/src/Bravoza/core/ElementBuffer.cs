/*
 * Buffers element-valued writes for a MultiDimView until flush, keeping one int value per buffered
 * tuple beside the base class's element numbers. Reserved size is counted per entry and handed
 * back to the session on clear, and doFlush sends both lists to the wrapped data object as ints.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Spring.Threading;
using rapi4net.RAPI;

namespace Bravoza.core
{
    sealed internal class ElementBuffer : BufferBase
    {
        static private readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal List<int> m_Values = new List<int> ();

        public ElementBuffer(MultiDimView data) : base(data)
        {
            if (tracer.IsDebugEnabled) 
            {
                tracer.DebugFormat("ctor({0})", data.Name);
            }

            // Bytes per entry: 4 per tuple index plus 4 for the value, e.g. dimension 3 gives 16.
            m_SingleSize = m_Dimension * 4 + 4;
        }

        internal override void dtor()
        {
            m_Values = null;
            base.dtor();
        }

        protected override int reservedSize()
        {
            return m_SingleSize * m_Values.Count;
        }

        internal override void clear()
        {
            m_Session.returnBufferSize(reservedSize());
            resetReserved();
            m_ElementNumbers.Clear();
            m_Values.Clear();
        }

        internal override void doFlush(int requestNr)
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: flush(reqnr:{1})", m_Parent.m_LogName, requestNr);
            }

            m_Parent.getWrapped().flushInts(requestNr, m_ElementNumbers.ToArray(), m_Values.ToArray());
        }

        /// <summary>
        /// The value passes through ElementSpace.StackElnr and is read back after addTuple, so
        /// whatever that field holds after addTuple is what gets stored.
        /// </summary>
        internal void add(ITuple tup, int value)
        {
            ElementSpace.StackElnr = value;
            addTuple (tup);
            m_Values.Add(ElementSpace.StackElnr);
        }

        /// <summary>
        /// Negative values are placeholders replaced through actualNumbers, e.g. -4 becomes
        /// actualNumbers[4]; non-negative ones are kept.
        /// </summary>
        internal override void renumber(int[] actualNumbers)
        {
            base.renumber(actualNumbers);
            for (int t = 0; t < m_Values.Count; t += 1)
            {
                if (m_Values[t] < 0)
                {
                    m_Values[t] = actualNumbers[-m_Values[t]];
                }
            }
        }
    }
}
