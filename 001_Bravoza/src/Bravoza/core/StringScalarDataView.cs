/*
 * Provides a string-valued scalar view over a wrapped IData, keeping the value in m_Value.sval and
 * a cardinality in m_Card from BaseScalarDataView. A set compares the new value with the stored
 * one and the default, updates the cardinality and writes through doWrite, while emptying restores
 * the default without writing.
 */
using System;
using rapi4net.RAPI;

namespace Bravoza.core
{
    /// <summary>
    /// This class is the implementation of string and element valued scalar data on <see cref="IData"/>
    /// </summary>
    internal class StringScalarDataView : BaseScalarDataView
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Uses a separate logger named with a "trace." prefix so that call tracing can be
        /// configured apart from the class logger.
        /// </summary>
        private static readonly log4net.ILog tracer = log4net.LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); 

        #region Constructors

        internal StringScalarDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin mda,
                                    Filter filter)
            : base(wrapped, mda, filter)
        {
        }

        #endregion

        #region Methods

        internal override void dtor()
        {
            tracer.DebugFormat("{0}: dtor", m_LogName);
            base.dtor();
        }

        #endregion

        #region ValueString implementation

        public override ValueType ValueType
        {
            get
            {               
                tracer.DebugFormat("{0}: getValueType()", m_LogName);
                return ValueType.vtString;
            }
        }

        internal override void frontendSetEmpty()
        {
            // A cardinality of zero together with the default string marks the value as empty.
            m_Card = 0;
            m_Value.sval = m_Default.sval;
        }
        protected override void internalSetStringValue(string value, bool bIfElementParameterInsertElemIntoRange)
        {
            tracer.DebugFormat("{0}: internalSetStringValue({1})", m_LogName, value);
            // A negative cardinality forces the write even when the string is unchanged; otherwise
            // an equal value is ignored.
            if (m_Card < 0 ||
                !m_Value.sval.Equals(value))
            {
                // Equality with the default gives cardinality 0, any other string gives 1.
                m_Card = !value.Equals(m_Default.sval) ?  1 : 0;
                m_Value.sval = value;
                doWrite();
            }
        }
        protected override String internalGetStringValue()
        {
            tracer.DebugFormat("{0}: internalGetStringValue()", m_LogName);
            return m_Value.sval;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + String;
        }

        #endregion
    }
}
