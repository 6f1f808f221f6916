/*
 * Iterator over a double data view that reads the value at the current position out of the current
 * block as a double. The Double property checks the position before reading and turns internal
 * errors into handled errors, while valueToString reads the same value without that check and
 * formats it with the current culture.
 */
using System;
using rapi4net.RAPI;
using log4net;

namespace Bravoza.core
{

    internal sealed class DoubleIterator : MultiDimIterator
    {
        private static new readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal DoubleIterator(MultiDimView parent) : base(parent) { }
        internal DoubleIterator(Filter filter, int dimension, MultiDimView parent)
            : base(parent, filter, dimension) { }

        #region Iterator.DataRead
        public override double Double
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: Double", m_Parent.m_LogName);
                }
                try
                {
                    // Validates the current position before the block is read; without it
                    // m_CurrentBlock or m_CurrentPosition might not point to a valid value.
                    onPosition();
                    // The cast assumes the parent view produces DoubleBlock blocks.
                    return ((DoubleBlock)m_CurrentBlock).getValue(m_CurrentPosition);
                }
                catch (InternalException ie)
                {
                    m_ErrorHandler.handleException(ie);
                }
                // Returned only when handleException does not throw.
                return 0;
            }
        }
        internal override String valueToString() 
        { 
            // No onPosition check is made here, so the caller must already be on a valid position.
            return ((DoubleBlock)m_CurrentBlock).getValue(m_CurrentPosition).ToString(); 
        }
        #endregion
    }

}
