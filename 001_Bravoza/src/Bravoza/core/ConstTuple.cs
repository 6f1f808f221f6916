/*
 * Presents an existing Tuple as a read-only ITuple. The constructor wraps each of the tuple's
 * elements in a ConstElement once, and reads go to those wrappers. The three mutating calls
 * (close, copy and setTuple) only report an error through the wrapped tuple's error handler.
 * Validity, cloning and string output are delegated to the wrapped tuple.
 */
using System;

using log4net;

using Bravoza;

namespace Bravoza.core
{
    internal sealed class ConstTuple : BaseTuple, ITuple
    {
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The dimension is read once here, and each ConstElement is built with the wrapped tuple's
        /// session.
        /// </summary>
        public ConstTuple(Tuple tuple)
        {
            m_Tuple = tuple;
            m_Dimension = tuple.m_Dimension;
            m_ConstElements = new ConstElement[m_Dimension];
            for (int index = 0; index < m_Dimension; index++)
            {
                m_ConstElements[index] = new ConstElement(tuple.m_Session, tuple.m_Elements[index]);
            }
        }

        public IElement this[int index]
        {
            get
            {
                if (tracer.IsDebugEnabled) tracer.Debug("getElement");
                try
                {
                    // An index at or above the dimension reports a local error, and the getter
                    // then returns null. Any InternalException goes to the error handler and also
                    // ends in null.
                    if (index < m_Dimension) return m_ConstElements[index];
                    else m_Tuple.m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "the index is to large");
                }
                catch (InternalException e)
                {
                    m_Tuple.m_ErrorHandler.handleException(e);
                }
                return null;
            }
        }

        public String toLogString()
        {
            return m_Tuple.toLogString();
        }

        /// <summary>
        /// Shared by close, copy and setTuple, so every write attempt on this wrapper ends in a
        /// directError.
        /// </summary>
        private void readOnlyError(String x)
        {
            m_Tuple.m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Cannot " + x + " a read only tuple.");
        }

        public void close()
        {
            if (tracer.IsDebugEnabled) tracer.Debug("close");
            readOnlyError("close");
        }

        public void copy(ITuple other)
        {
            if (tracer.IsDebugEnabled) tracer.Debug("setTuple");
            readOnlyError("copy to");
        }

        /// <summary>
        /// Unlike the indexer, this has no range check and no error-handler path.
        /// </summary>
        public BaseElement internalGetElement(Int32 index)
        {
            if (tracer.IsDebugEnabled) tracer.Debug("internalGetElement");
            return m_ConstElements[index];
        }

        public bool isValid()
        {
            return m_Tuple.isValid();
        }

        /// <summary>
        /// Delegates to the wrapped tuple rather than wrapping its result again.
        /// </summary>
        public ITuple clone()
        {
            return m_Tuple.clone();
        }

        public Int32 Dimension
        {
            get
            {
                return m_Dimension;
            }
        }

        public bool Readonly
        {
            get
            {
                return true;
            }
        }

        public void setTuple(Bravoza.Tuple tup)
        {
            if (tracer.IsDebugEnabled) tracer.Debug("setTuple");
            readOnlyError("copy to ");
        }

        /// <summary>
        /// Collects each element's ElementNr in index order, so a dimension of 3 yields a
        /// three-entry array.
        /// </summary>
        public Int32[] getSendTuple()
        {
            Int32[] res = new Int32[m_Dimension];
            for (int i = 0; i < m_Dimension; i++)
            {
                res[i] = m_ConstElements[i].ElementNr;
            }
            return res;
        }

        public override String ToString()
        {
            return m_Tuple.ToString();
        }

        private ConstElement[] m_ConstElements;
        private Tuple m_Tuple;
        private Int32 m_Dimension;
    }
}
