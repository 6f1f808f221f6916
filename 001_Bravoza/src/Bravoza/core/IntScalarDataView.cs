using System.Reflection;

namespace Bravoza.core
{
    /// <summary>
    /// This class provides an interface to access scalar data of int 
    /// type through the scheduler front-end interface.
    /// </summary>
    internal class IntScalarDataView : BaseScalarDataView
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly log4net.ILog tracer = log4net.LogManager.GetLogger(string.Concat("trace.", MethodBase.GetCurrentMethod().DeclaringType.FullName));

        /// <summary>
        /// Create an new local copy for an int scalar, index of set double or int.
        /// </summary>
        internal IntScalarDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin mda, Filter filter) : base(wrapped, mda, filter)
        {
        }

        internal override void dtor()
        {
            tracer.DebugFormat("{0}: dtor", m_LogName);
            // parent class destructor
            base.dtor();
        }

        public override ValueType ValueType
        {
            get
            {
                tracer.DebugFormat("{0}: getValueType()", m_LogName);
                return ValueType.vtInteger;
            }
        }

        internal override void frontendSetEmpty()
        {
            // Empty means a cardinality of 0 with the value back at the default, the same state as
            // storing the default value.
            m_Card = 0;
            m_Value.ival = m_Default.ival;
        }

        protected override void internalSetIntValue(int value, bool bIfElementParameterInsertElemIntoRange)
        {
            tracer.DebugFormat("{0}: internalSetIntValue({1})", m_LogName, value);

            // A negative cardinality forces the write even when the value is unchanged. Otherwise,
            // an equal value skips the write.
            if ((m_Card < 0) || (m_Value.ival != value))
            {
                // Only a value that differs from the default counts. With a default of 0, storing
                // 0 gives a cardinality of 0 and storing 7 gives 1.
                m_Card = (value != m_Default.ival) ? 1 : 0;
                m_Value.ival = value;
                doWrite();
            }
        }

        protected override int internalGetIntValue()
        {
            tracer.DebugFormat("{0}: internalGetIntValue()", m_LogName);
            return m_Value.ival;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + this.Int.ToString();
        }
        
    }
}
