/*
 * Implements a data view whose values are element numbers of a range set. The constructor takes a
 * reference on the range and builds one reusable element plus a read-only wrapper around it. Every
 * read runs find, which overwrites that element's number and returns the same wrapper, so an
 * element returned earlier shows the value of the latest read. Writes check read-only status, the
 * tuple and the element, then buffer only the element's int number in a lazily created
 * ElementBuffer.
 */
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
    

    internal abstract class ElementDataView : MultiDimView
    {
        private static new readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static new readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Single shared element whose ElementNr is overwritten by each find.
        /// </summary>
        internal Element m_Value;
        /// <summary>
        /// Read-only view of m_Value that is handed out by getElement.
        /// </summary>
        internal ConstElement m_ValueWrapper;
        internal BaseSet m_Range;

        #region constructor / destructor
      public ElementDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin, Filter filter, DataCallBack cb, int dimension, BaseSet range)
            : base(wrapped, admin, filter, cb, dimension)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: ctor", m_LogName);
            }
            m_Range = range;
            // The view takes a reference on the range it was given.
            m_Range.increaseRefCnt();
            // An integer element space gets an IntElement; any other space gets a plain Element on
            // the same range.
            if (m_Range.getElementSpace().isInteger())
            {
                m_Value= new IntElement(m_Range, true);
            }
            else
            {
                m_Value = new Element(m_Range, true);
            }
            // The wrapper's error handler is named after the set of m_Value.
            m_ValueWrapper = new ConstElement(m_Admin.Session, m_Value);
        }

        internal override void dtor()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: dtor", m_LogName);
            }
            // Only clears the references. Because internalClose tests m_Range for null, after dtor
            // it skips closing the sets and goes straight to base.internalClose.
            m_Value = null;
            m_Range = null;
        }
        #endregion

        internal ElementBuffer elementBuffer()
        {
            if (m_Buffer == null)
            {
                m_Buffer = new ElementBuffer(this);
            }
            return (ElementBuffer)m_Buffer;
        }

        internal override void internalClose()
        {
            if (m_Range != null)
            {
                // Closes the element's set first and then the range, before the base view is
                // closed.
                m_Value.m_Set.internalClose();
                m_Range.internalClose();
            }
            base.internalClose();
        }
        #region Overrides from IData
        public override ValueType ValueType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: getValueType()", m_LogName);
                }
                return ValueType.vtElement;
            }
        }
        #endregion 
        #region Overrides from MultiDimView
        public override IElement getElement(Bravoza.Tuple tuple)
        {
            try
            {
                setToMyTuple(tuple);
                return getElement(m_Tuple);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
            return null;
        }
        internal void find(ITuple tuple)
        {
            m_Admin.prepareForRead();
            Valuerecord val = new Value();
            m_ErrorHandler.safeCall(
                delegate(ref Status status)
                {
                    m_Wrapped.find(((Tuple)tuple).getSendTuple(), ref val, ref status);
                },
                "find");
            // The wrapped data stores element numbers as ints, so ival is copied into the shared
            // element.
            m_Value.ElementNr = val.ival;
        }
        public override IElement getElement(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: getElement({1})", m_LogName, ((BaseTuple)tuple).toLogString());
            }
            try
            {
                find(tuple);
                // Always the same wrapper instance: a caller that needs a value to survive the
                // next read must copy or clone it.
                return m_ValueWrapper;
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
            return null;
        }
        public override void setValue(Bravoza.Tuple pos, IElement value)
        {
            try
            {
                setToMyTuple(pos);
                setValue(m_Tuple, value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        public override void setValue(ITuple pos, IElement value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue({1})", m_LogName, ((BaseTuple)pos).toLogString());
            }
            try
            {
                internalSetValue(pos, value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }

        internal override MultiDimIterator newIter(Filter filter, int dim)
        {
            if (filter == null)
            {
                return new ElementIterator(this);
            }
            else
            {
                return new ElementIterator(filter, dim, this);
            }
        }
        internal override int valueSize() 
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: valueSize()", m_LogName);
            }
            // Each stored value is an int element number, so 4 bytes.
            return (sizeof(int)); 
        }
        public override void insert(Bravoza.Tuple pos, IElement value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("insert(element)");
            }
            try
            {
                // Unlike the double view, the tuple is converted before the read-only check, which
                // happens inside internalSetValue.
                insertToMyTuple(pos);
                internalSetValue(m_Tuple,  value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        #endregion
        internal void internalSetValue(ITuple pos, IElement value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: internalSetValue({1})", m_LogName, ((BaseTuple)pos).toLogString());
            }
            m_Admin.errorIfReadOnly();
            if (!pos.isValid())
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid tuple.");
            }
            // validNumber requires ElementNr above InvalidFrontier (-536870913). For example
            // NoElement (0) passes, but UninitializedElement (-842150451) is reported as an
            // invalid element.
            if (!((BaseElement)value).validNumber())
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid element.");
            }
            // Only the element number is buffered; the element object itself is not kept.
            int nr = ((BaseElement)value).ElementNr;
            m_Admin.prepareForWrite(this);
            elementBuffer().add(pos, nr);
        }
    }
}
