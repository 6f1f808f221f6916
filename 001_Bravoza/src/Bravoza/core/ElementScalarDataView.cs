/*
 * Holds one element-valued scalar view over a filtered element data object, storing the value as
 * an element number in m_Value.ival and mirroring it in m_ElementValue. The value is fetched from
 * the base only while m_Card is negative and cached after that. Writes pass through
 * internalSetElementNumber, which updates all three fields and calls doWrite only on change.
 */
using System;
using rapi4net.RAPI;
using log4net;

/**
 * This class implements common functionality for ElementScalarDataViews
 */
namespace Bravoza.core
{
    internal abstract class ElementScalarDataView : BaseScalarDataView
    {
        /**
         * the Element Space of this data object
         */
        internal BaseSet m_Range;

        /**
         * For implementing out IElement and get_Element().
         */
        internal Element m_ElementValue;
        internal ConstElement m_ValueWrapper;

        /**
         * Constructor using a filter.
         */
        internal ElementScalarDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin mda, Filter filter)
        :
            base(wrapped, mda, filter)
        {
            tracer.DebugFormat("{0}: ctor()", m_LogName);
            // The range is taken from the admin's main data view, which must be an ElementDataView
            // for this cast to succeed.
            m_Range = ((ElementDataView)m_Admin.m_Main).m_Range;
        }

        /**
         * Destructor to clean up resources.
         */
        internal override void dtor()
        {
            tracer.DebugFormat("{0}: dtor", m_LogName);
            base.dtor();
        }

        internal override void internalClose()
        {
            base.internalClose();
        }

        public override Bravoza.ValueType ValueType
        {
            get
            {
                tracer.DebugFormat("{0}: getValueType()", m_LogName);
                return ValueType.vtElement;
            }
        }

        /**
         * Set the value to default.
         */
        internal override void frontendSetEmpty()
        {
            // Resets the local state to the default without calling doWrite, unlike
            // internalSetElementNumber.
            m_Card = 0;
            m_Value.ival = m_Default.ival;
            m_ElementValue.ElementNr = m_Default.ival;
        }

        internal override void retrieveValue()
        {
            tracer.DebugFormat("{0}: retrieveValue()", m_LogName);
            // A non-negative m_Card means m_Value and m_ElementValue already hold the value, so no
            // fetch happens.
            if (m_Card < 0)
            {
                base.retrieveValue();
                m_ElementValue.ElementNr=m_Value.ival;
            }
        }

        protected override void internalSetElementValue(IElement value)
        {
            tracer.DebugFormat("{0}: internalSetElementValue({1})", m_LogName, ((BaseElement) value).ElementNr);
            // The incoming element is copied first, so its element number is what gets compared
            // and written.
            m_ElementValue.assignOtherElement(value);
            internalSetElementNumber(m_ElementValue.ElementNr);
        }

        protected override IElement internalGetElementValue()
        {
            tracer.DebugFormat("{0}: internalGetElementValue()", m_LogName);
            return m_ValueWrapper;
        }

        internal void internalSetElementNumber(int elNr)
        {
            tracer.DebugFormat("{0}: internalSetElementNumber({1})", m_LogName, elNr);
            // Example with default 0 and current 4: elNr 4 is skipped, elNr 9 sets card 1 and
            // writes, elNr 0 sets card 0 and writes.
            if(m_Card <0 || m_Value.ival!=elNr)
            {
                m_Card = elNr != m_Default.ival?1:0;
                m_Value.ival = elNr;
                m_ElementValue.ElementNr = elNr;

                // doWrite runs only after card, number and mirror all agree.
                doWrite();
            }
        }

        public override String ToString()
        {
            return base.ToString() + ": " + this.Element.ToString();
        }

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

    } // end ElementScalarDataView class
}
