using System;
using System.Linq;
using rapi4net.RAPI;
using log4net;

/**
 * This class implements the IElementIterator interface.
 * It is almost identical to MapIterator, but keeps track of the value as well, so there
 * is no need retrieve the value on each loop.
 * The server side is always an iterator over whole ranges.
 */
namespace Bravoza.core
{
    /// <summary>
    /// Iterator over element-valued data; one Element instance is reused, so each read overwrites
    /// the object returned by the previous one.
    /// </summary>
    internal sealed class ElementIterator : MultiDimIterator
    {
        internal BaseSet m_Range;
        internal Element m_Element;

        /**
         * Create an iterator using a dataview as its parent.
         * This constructor adds the newly created iterator to the dataview seen as its parent.
         * @param parent is the dataview to link to.
         */
        internal ElementIterator( ElementDataView parent)
        :
            base(parent)
        {
            // The range is shared with the parent dataview; close() and parentClosed() release it
            // through internalClose only once m_Element has been created.
            m_Range = parent.m_Range;
            // Stays null until Element, Int or String is first read, so an iterator that was never
            // read does not close the range.
            m_Element = null;
        }

        /**
         * Create an iterator using a dataview and a filter as its parent.
         * This constructor adds the newly created iterator to the dataview seen as its parent.
         * It is thus not declared as internal, since this would result in problem in t_Sart.dll.
         * @param filter is the filter to use.
         * @param dimension is the filter dimension to use.
         * @param parent is the dataview to link to.
         */
        public ElementIterator(Filter filter, int dimension, ElementDataView parent)
        :
            base(parent, filter, dimension)
        {
            m_Range = parent.m_Range;
            m_Element = null;
        }

        /**
         * Destructor.
         * to emulate C++ we clean up the iterator's member variables here.
         * this is explicitly called from the session (as in RapiSessionIml::ObjDtor).
         */
        internal override void dtor()
        {
            // Dropping the range reference closes nothing; the server-side release is done in
            // close() or parentClosed().
            m_Range = null;
            if (m_Element != null)
            {
                m_Element.dtor();
            }
            m_Element = null;
        }

        /**
         * Close this iterator.
         * Cleans up server side resources.
         */
        public override void close()
        {
            if(logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: close", m_Parent.m_LogName);
            }

            try
            {
                // The range is closed only if the element exists, which matches the lazy creation
                // in the getters.
                if (m_Element != null)
                {
                    m_Range.internalClose();
                }
                // The base close runs after the range release, and it runs even when no element
                // was created.
                base.close();
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        /**
         * Notification from the parent dataview that it is going to close.
         * We can then clean our backend data if the element was allocated
         */
        internal override void parentClosed()
        {
            // The range is released here too, so a parent dataview closing first still frees it;
            // the iterator closing itself takes the close() path instead.
            if (m_Element != null)
            {
                m_Range.internalClose();
            }
            base.parentClosed();
        }

        /**
         * Get the element value.
         * @param val is the output parameter to store the value in. Must be non-null.
         */
        public void getValue(IElement val)
        {
            if(logger.IsDebugEnabled)
            {
                // The log line casts val to BaseElement before the try block, so a null or foreign
                // IElement throws here, outside the error handler.
                logger.DebugFormat("{0}: getValue({1})", m_Parent.m_LogName, ((BaseElement) val).ElementNr.ToString());
            }

            try
            {
                // onPosition comes before the block read, so m_CurrentBlock and m_CurrentPosition
                // are valid for the lookup.
                onPosition();
                // Blocks hold element numbers rather than labels; the caller's element turns the
                // number into a label.
                int elnr = ((IntBlock) m_CurrentBlock).getValue(m_CurrentPosition);
                ((BaseElement) val).ElementNr=elnr;
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        /**
         * Create an Element that can be used as an output parameter for getValue().
         */
        public IElement createElementValue()
        {
            if(logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: createElementValue()", m_Parent.m_LogName);
            }
            return m_Parent.createElementValue();
        }

        public override IElement Element
        {
            get
            {
                if(logger.IsDebugEnabled)
                {
                    logger.DebugFormat("{0}: get_Element", m_Parent.m_LogName);
                }

                try
                {
                    onPosition();

                    // The element type follows the element space: IntElement for integer spaces
                    // and Element otherwise, so IntLabel and Label behave as expected.
                    if (m_Element == null)
                    {
                        if (m_Range.getElementSpace().isInteger())
                            m_Element = new IntElement(m_Range, true);
                        else
                            m_Element = new Element(m_Range, true);
                    }
                    int elnr = ((IntBlock) m_CurrentBlock).getValue(m_CurrentPosition);
                    m_Element.ElementNr=elnr;
                    // Every call returns the same instance, so the caller must copy it to keep a
                    // value across iterations.
                    return m_Element;
                }
                catch (InternalException ex)
                {
                    m_ErrorHandler.handleException(ex);
                }
                // Reached only after handleException has passed the messages to the user callback.
                return null;
            }
        }

        public override int Int
        {
            get
            {
                if(logger.IsDebugEnabled)
                {
                    logger.DebugFormat("{0}: get_Int", m_Parent.m_LogName);
                }

                try
                {
                    // localError throws, so a non-integer range reaches the catch below and the
                    // getter returns 0.
                    if (!m_Range.getElementSpace().isInteger())
                    {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The range is not a subset of Integers.");
                    }

                    onPosition();

                    // Int can only be reached for an integer range, so any element created here is
                    // an IntElement.
                    if (m_Element == null)
                    {
                        m_Element = new IntElement(m_Range, true);
                    }

                    int elnr = ((IntBlock) m_CurrentBlock).getValue(m_CurrentPosition);
                    m_Element.ElementNr = elnr;
                    
                    return m_Element.IntLabel;
                }
                catch (InternalException ex)
                {
                    m_ErrorHandler.handleException(ex);
                }
                // 0 is a fallback after an error and cannot be told apart from a real label of 0.
                return 0;
            }
        }

        public override string String
        {
            get
            {
                if(logger.IsDebugEnabled)
                {
                    logger.DebugFormat("{0}: get_String", m_Parent.m_LogName);
                }
                try
                {
                    // String is rejected for integer ranges; those labels are read through Int.
                    if (m_Range.getElementSpace().isInteger())
                    {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The range is a subset of Integers.");
                    }

                    onPosition();

                    if (m_Element == null)
                    {
                        m_Element = new Element(m_Range, true);
                    }

                    int elnr = ((IntBlock) m_CurrentBlock).getValue(m_CurrentPosition);
                    m_Element.ElementNr = elnr;
                    
                    return m_Element.Label;
                }
                catch (InternalException ex)
                {
                    m_ErrorHandler.handleException(ex);
                }
                // An empty string means the error was already reported through the callback.
                return "";
            }
        }

        ///
        /// conversions
        ///
        internal override string valueToString()
        {
            // Uses the Int property on an integer range and the String property otherwise.
            if (m_Range.getElementSpace().isInteger())
            {
                return Int.ToString();
            }
            return String;
        }

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("DebugFormat." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    } // end ElementIterator
}
