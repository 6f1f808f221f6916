/*
 * Buffers integer values for the tuples of a MultiDimView and sends them with flushInts. The k-th
 * value belongs to element numbers k×m_Dimension through k×m_Dimension+m_Dimension−1.
 */
using System.Collections.Generic;
using log4net;



namespace Bravoza.core
{
    internal sealed class IntBuffer : BufferBase
    {
        internal List<int> m_Values = new List<int>();
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public IntBuffer(MultiDimView data) : base(data) {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("ctor({0})", data.Name);
            }
            // Counts 4 bytes per element number plus 4 for the value, so dimension 3 gives 16.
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
        /// <summary>
        /// Returns m_SingleSize bytes per held value before emptying both lists, then restarts the
        /// growth step.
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
            m_Parent.getWrapped().flushInts(requestNr, m_ElementNumbers.ToArray(), m_Values.ToArray());
        }


        internal void add(ITuple tup, int value)
        {
            addTuple(tup);
            m_Values.Add(value);
        }
    }
}
