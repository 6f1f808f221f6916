/*
 * Buffers double values for the tuples of a MultiDimView and sends them with flushDoubles. Each
 * value is paired with the m_Dimension element numbers appended just before it.
 */
using System.Collections.Generic;
using log4net;


namespace Bravoza.core
{
    internal sealed class DoubleBuffer : BufferBase
    {
        internal List<double> m_Values = new List<double>();
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public DoubleBuffer(MultiDimView data)
            : base(data)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("ctor({0})", data.Name);
            }
            // Counts 4 bytes per element number plus 8 for the double, so dimension 2 gives 16.
            m_SingleSize = m_Dimension * 4 + 8;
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
        /// <summary>
        /// The bytes are computed before the lists are cleared, because reservedSize counts
        /// m_Values: 5 values at 16 bytes return 80.
        /// </summary>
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
            m_Parent.getWrapped().flushDoubles(requestNr, m_ElementNumbers.ToArray(), m_Values.ToArray());
        }


        internal void add(ITuple tup, double value)
        {
            addTuple(tup);
            m_Values.Add(value);
        }
    }
}
