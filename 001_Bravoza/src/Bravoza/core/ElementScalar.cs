/*
 * Holds a single element-valued scalar whose value is an element number kept in m_Value.ival,
 * mirrored in m_ElementValue and handed out through m_ValueWrapper. Reads go through
 * retrieveValue, which refreshes the mirror after the base class fetches the number. Writes go
 * through setValue and setElementNr, or empty, which compare against the current number and call
 * handleNewValue only when something changes. m_Card is 0 for the default number, 1 for any other,
 * and -1 forces the next write through.
 */
using System;
using rapi4net.RAPI;
using log4net;

/**
 * This class implements common functionality for ElementScalars
 * See also the rapi4net documentation.
 */
namespace Bravoza.core
{
    internal abstract class ElementScalar : BaseScalar
    {
        /**
         * The element space of this data object
         */
        internal BaseSet m_Range;

        /**
         * to implement getValue( out IElement ) and get_Element
         */
        internal Element m_ElementValue;
        /// <summary>
        /// The object returned by the Element getter; callers receive this rather than
        /// m_ElementValue itself.
        /// </summary>
        internal ConstElement m_ValueWrapper;

        public ElementScalar(rapi4net.RAPI.IData wrapped, Session session, String name, BaseSet range)
        :
            base(wrapped, session, name)
        {
            m_Range = range;
        }

        /**
         * Destructor to clean up resources
         */
        internal override void dtor()
        {
            // Only drops references; after this m_Range is null, so a later internalClose skips
            // releasing the range and element set.
            m_Range=null;

            m_ElementValue = null;
            m_ValueWrapper = null;
        }

        internal override void retrieveValue()
        {
            // The base call fills m_Value first; the copy must follow so m_ElementValue matches
            // the freshly read number.
            base.retrieveValue();

            // copy to element
            m_ElementValue.ElementNr=m_Value.ival;
        }

        /**
         * Maintain pointer information to release range appropriately.
         */
        internal override void internalClose()
        {
            // Releases both the range and the set of m_ElementValue, and only while a range is
            // still held, before the base cleanup.
            if(m_Range!=null)
            {
                m_Range.internalClose();
                m_ElementValue.m_Set.internalClose();
            }
            base.internalClose();
        }

        public override String ToString()
        {
            // Reading Element runs retrieveValue, so ToString can fetch the value; on failure
            // Element is null and nothing follows the colon.
            return this.Name + ": " + Element;
        }

        /**
         * Make this element scalar incomplete.
         */
        public override void empty()
        {
            if(logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: empty()", m_Name);
            }

            try
            {
                errorIfReadOnly();
                // Already empty means no change and no notification, so repeated calls to empty
                // are harmless.
                if (m_Card != 0)
                {
                    m_ElementValue.ElementNr = m_Default.ival;
                    m_Value.ival = m_Default.ival;
                    m_Card = 0;

                    handleNewValue();
                }
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        public override Bravoza.ValueType ValueType
        {
            get
            {
                if(tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: get_valueType()", m_Name);
                }
                return ValueType.vtElement;
            }
        }

        public override Bravoza.IElement Element
        {
            get
            {
                if(tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: asElement()", m_Name);
                }
                try
                {
                    retrieveValue();
                    return m_ValueWrapper;
                }
                catch (InternalException ex)
                {
                    // Errors are passed to the user callback and the getter returns null instead
                    // of throwing.
                    m_ErrorHandler.handleException(ex);
                }
                return null;
            }
            set
            {
                setValue(value);
            }
        }

        public override void setValue(Bravoza.IElement value)
        {
            if(tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue({1})", m_Name, ((BaseElement) value).ElementNr);
            }

            try
            {
                errorIfReadOnly();
                // The incoming element is copied into m_ElementValue first, so setElementNr
                // compares using its element number.
                m_ElementValue.assignOtherElement(value);
                setElementNr(m_ElementValue.ElementNr);
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        internal void setElementNr(int elnr)
        {
            // Example with default 0 and current 3 (card 1): elnr 3 is skipped, elnr 7 sets card
            // 1, elnr 0 sets card 0; with card -1 even an equal number is written.
            if(m_Card == -1 || elnr!=m_Value.ival)
            {
                m_Value.ival=elnr;
                m_Card = elnr!=m_Default.ival?1:0;

                handleNewValue();
            }
        }

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    } // end ElementScalar class
}
