/*
 * Holds one double value for a scalar data view and writes it back through doWrite from the base
 * class only when the stored value actually changes. The cardinality m_Card is 0 when the value
 * equals the default and 1 otherwise, so setting the default value marks the scalar as empty. An
 * integer passed in is widened to double and follows the same path.
 */
using System.Reflection;

using log4net;

using rapi4net.RAPI;

namespace Bravoza.core
{
    /// <summary>
    /// Class to access Double scalars.
    /// </summary>
    internal sealed class DoubleScalarDataView : BaseScalarDataView
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);

        internal DoubleScalarDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin mda, Filter filter)
            : base(wrapped, mda, filter) {
        }

        internal override void dtor() {
            logger.DebugFormat("{0}: dtor", m_LogName);
            base.dtor();
        }

        public override ValueType ValueType {
            get {
                logger.DebugFormat("{0}: getValueType()", m_LogName);
                return Bravoza.ValueType.vtDouble;
            }
        }

        internal override void frontendSetEmpty() {
            // Resets the value in memory only and does not call doWrite, unlike
            // internalSetDoubleValue.
            m_Card = 0;
            m_Value.dval = m_Default.dval;
        }

        protected override void internalSetDoubleValue(double value) {
            logger.DebugFormat("{0}: internalSetDoubleValue({1})", m_LogName, value);
            // A negative m_Card forces the write even when the value matches. For example, with
            // default 0.0 and m_Card -1, setting 0.0 stores card 0 and still writes.
            if (m_Card < 0 || m_Value.dval != value) {
                m_Card = value == m_Default.dval ? 0 : 1;
                m_Value.dval = value;
                doWrite();
            }
        }

        protected override void internalSetIntValue(int value, bool bIfElementParameterInsertElemIntoRange) {
            logger.DebugFormat("{0}: internalSetIntValue({1})", m_LogName, value);
            // Widens to double, so the insert flag is ignored for this value type.
            internalSetDoubleValue(value);
        }

        protected override double internalGetDoubleValue() {
            logger.DebugFormat("{0}: internalGetDoubleValue()", m_LogName);
            return m_Value.dval;
        }

        public override string ToString() {
            return base.ToString() + ": " + Double.ToString();
        }
    }
}
