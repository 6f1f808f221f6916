/*
 * Buffers string values for the tuples of a MultiDimView and sends them with flushStrings. Each
 * value is paired with the element numbers of the tuple added with it.
 */
using System.Collections.Generic;
using log4net;


namespace Bravoza.core
{
    internal sealed class StringBuffer : BufferBase
    {
        internal List<string> m_Values = new List<string>();
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public StringBuffer(MultiDimView data)
            : base(data)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("ctor({0})", data.Name);
            }
            // A fixed 30 bytes is counted per string regardless of its length, plus 4 per element
            // number.
            m_SingleSize = m_Dimension * 4 + 30;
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
        /// Returns the counted bytes, 30 + 4×dimension per value, before the lists are emptied,
        /// because reservedSize reads m_Values.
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
            m_Parent.getWrapped().flushStrings(requestNr, m_ElementNumbers.ToArray(), m_Values.ToArray());
        }


        internal void add(ITuple tup, string value)
        {
            addTuple(tup);
            m_Values.Add(value);
        }


    }
}
