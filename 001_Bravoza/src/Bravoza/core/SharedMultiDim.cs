/*
 * Implements the string-valued and double-valued data objects, a per-data flush counter, and the
 * tuple type that addresses cells by element number. SharedMultiDim counts outstanding flush
 * requests under its lock and holds back closing a data handle until the last flush is
 * acknowledged or a timeout resets the count. The string views do not write single cells directly:
 * each write calls prepareForWrite on the admin and then adds to a lazily created buffer.
 * Whole-domain writes reserve buffer space first and always hand it back to the session in a
 * finally block. Element-typed views translate labels to element numbers within their range set,
 * and Tuple supplies the element-number array that reads pass to find.
 */
using System;
using Bravoza;
using rapi4net.RAPI;
using log4net;

namespace Bravoza.core
{
    /// <summary>
    /// Tracks how many flushes are outstanding for one data object shared through a MultiDimAdmin,
    /// and defers closing its data handle until that number reaches zero.
    /// </summary>
    sealed class SharedMultiDim
        :
            GeneralDataReciever
    {
        /// <summary>
        /// Handle waiting to be closed; set only by closeRapiData while flushes are pending, and
        /// cleared when the count drops to zero or a timeout resets it.
        /// </summary>
        private rapi4net.RAPI.IData m_RapiData;
        private static readonly ILog logger
            = LogManager.GetLogger(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer =
            LogManager.GetLogger(
                "trace." +
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Number of flushes sent but not yet acknowledged; addFlush raises it by one, while
        /// flushComplete lowers it by one for each acknowledgement the session accepts.
        /// </summary>
        internal int m_FlushCount;

        private MultiDimAdmin m_Admin;

        public SharedMultiDim(MultiDimAdmin admin, string name)
            :
                base(admin.Session, name)
        {
            m_Admin = admin;
        }

        /// <summary>
        /// Counts as received only when no flush is outstanding.
        /// </summary>
        internal override bool dataReceived()
        {
            return (m_FlushCount == 0);
        }

        /// <summary>
        /// Resets the count under the lock and closes any deferred handle right away, because no
        /// more acknowledgements are expected to close it.
        /// </summary>
        internal void handleTimeOut()
        {
            dolock();
            m_FlushCount = 0;
            if (m_RapiData != null)
            {
                m_RapiData.close();
                m_RapiData = null;
            }
            doUnlock();
        }

        /// <summary>
        /// Unlike handleTimeOut this runs without the lock: it zeroes the count, passes the timeout
        /// to the admin's current flusher, detaches that flusher from the admin and then reports
        /// the timed-out admin to the session.
        /// </summary>
        internal override void onTimeOut()
        {
            m_FlushCount = 0;
            m_Admin.m_CurrentFlusher.onTimeOut();
            m_Admin.m_CurrentFlusher = null;
            m_Session.timeOutMultiDimFlush(m_Admin);
        }

        /// <summary>
        /// Called once for each flush sent, before its acknowledgement can arrive, so that
        /// flushComplete has a count to lower.
        /// </summary>
        internal void addFlush()
        {
            dolock();
            m_FlushCount++;
            doUnlock();
        }

        /// <summary>
        /// Clears the whole count rather than lowering it by one.
        /// </summary>
        private void removeFlush()
        {
            tracer.DebugFormat("{0}: removeFlush()", m_Name);
            dolock();
            m_FlushCount = 0;
            doUnlock();
        }

        /// <summary>
        /// Returns true once nothing is outstanding. Example: after two addFlush calls the count is
        /// 2; the first accepted acknowledgement lowers it to 1 and returns false, and the second
        /// lowers it to 0, closes the deferred handle and returns true.
        /// </summary>
        internal bool flushComplete(int requestNr, Status status)
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: flushComplete(reqnr:{1})", m_Name,requestNr);
            }
            dolock();
            // The count is lowered, and waiters signalled, only when a session exists and accepts
            // the request number and status; a rejected acknowledgement leaves the count
            // unchanged.
            if (m_Session != null &&
                m_Session.flushOK(requestNr, status, this))
            {
                m_FlushCount--;
                m_Condition.Signal();
            }
            // Read while the lock is still held, so the handle close below and the return value
            // both use the same count.
            bool b = (m_FlushCount == 0);
            if ((m_RapiData != null)     &&
                    (b))
            {
                m_RapiData.close();
                m_RapiData = null;
            }
            doUnlock();
            return b;
        }

        /// <summary>
        /// Closes the given handle at once when no flush is pending; otherwise stores it so that
        /// the final flushComplete or handleTimeOut can close it.
        /// </summary>
        internal void closeRapiData(rapi4net.RAPI.IData rapiData)
        {
            dolock();
            if (m_FlushCount == 0)
                rapiData.close();
            else
                m_RapiData = rapiData;
            doUnlock();
        }
    }

    /// <summary>
    /// Multidimensional view whose cells hold plain strings; single writes go through a
    /// StringBuffer, and reads call find on the wrapped data.
    /// </summary>
    sealed class StringDataView
        :
            MultiDimView
    {
        private static readonly ILog logger
            = LogManager.GetLogger(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer =
            LogManager.GetLogger(
                "trace." +
                System.Reflection.MethodInfo
                    .GetCurrentMethod().DeclaringType);

        public StringDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin,
                                Filter filter, DataCallBack cb, int dimension)
            :
                base(wrapped, admin, filter, cb, dimension)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: ctor()",m_LogName);
            }
        }

        /// <summary>
        /// Creates the buffer on the first write; the cast relies on m_Buffer having been created
        /// here as a StringBuffer.
        /// </summary>
        private StringBuffer stringBuffer()
        {
            if (m_Buffer == null)
                m_Buffer = new StringBuffer(this);
            return (StringBuffer) m_Buffer;
        }

        public override ValueType ValueType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: getValueType()",m_LogName);
                }
                return ValueType.vtString;
            }
        }

        /// <summary>
        /// A null filter yields an iterator over the whole view; otherwise the filter is applied to
        /// the given dimension.
        /// </summary>
        internal override MultiDimIterator newIter(Filter filter, int dim)
        {
            if (filter == null)
                return new StringIterator(this);
            return new StringIterator(filter, dim, this);
        }

        /// <summary>
        /// Writes the whole domain in RMO order. The buffer size reserved by setValuesPrepare is
        /// returned also if an InternalException is raised.
        /// </summary>
        public override void setValues(string[] val)
        {
            tracer.DebugFormat("{0} : setValues",m_LogName);
            try
            {
                // Sized by the input length; the returned info supplies the block size and request
                // number passed to the writer, plus the reservation that the finally block gives
                // back.
                SetValuesInfo info = setValuesPrepare(val.Length);
                try
                {
                    FullDomainWriterStringToString writer =
                        new FullDomainWriterStringToString(val);
                    writer.init(m_LogName, m_IndexDomains,
                                val.Length,info.m_Blocksize,
                                m_Wrapped,
                                info.m_RequestNr, m_ErrorHandler,
                                m_Admin);

                    writer.doSetValuesRMO();
                }
                finally
                {
                    // Runs whether or not the writer throws, so the session's reserved buffer size
                    // is never left taken.
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }
        /// <summary>
        /// Same steps as setValues, except that the writer runs doSetValuesCMO instead of
        /// doSetValuesRMO.
        /// </summary>
        public override void setValuesCMO(string[] val)
        {
            tracer.DebugFormat("{0} : setValues",m_LogName);
            try
            {
                SetValuesInfo info = setValuesPrepare(val.Length);
                try
                {
                    FullDomainWriterStringToString writer =
                        new FullDomainWriterStringToString(
                            val);
                    writer.init(m_LogName, m_IndexDomains,
                                val.Length,info.m_Blocksize,
                                m_Wrapped,
                                info.m_RequestNr, m_ErrorHandler,
                                m_Admin);

                    writer.doSetValuesCMO();
                }
                finally
                {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Converts the public tuple into the view's reused m_Tuple and delegates to the ITuple
        /// overload; returns null if the conversion raises an InternalException.
        /// </summary>
        public override string getString(Bravoza.Tuple tuple)
        {
            try
            {
                setToMyTuple(tuple);
                return getString(m_Tuple);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
            return null;
        }

        /// <summary>
        /// Reads one cell with a direct find on the wrapped data rather than through the write
        /// buffer; the argument must be a concrete Tuple, because it is cast both for logging and
        /// for getSendTuple.
        /// </summary>
        public override string getString(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat(
                    "{0}: getString({1})",m_LogName,((BaseTuple) tuple).toLogString());
            }
            try
            {
                // Runs before the find so the admin can get ready for a read; writes instead go
                // through prepareForWrite.
                m_Admin.prepareForRead();
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("{0}: wrapped.find()",m_LogName);
                }
                // Receives the result through the ref parameter of find; safeCall runs the
                // delegate with a status and takes the label "find" for error reporting.
                Valuerecord val = new rapi4net.RAPI.Value();
                m_ErrorHandler.safeCall(
                    delegate(ref Status status)
                        {
                            m_Wrapped.find(((Tuple) tuple).getSendTuple(),
                                           ref val, ref status);
                        },
                        "find");
                // Only the string part of the record is returned; any InternalException goes to
                // the handler and yields null.
                return val.sval;
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                return null;
            }
        }

        /// <summary>
        /// Fails on read-only data first; insertToMyTuple is used instead of setToMyTuple so the
        /// tuple's labels are added rather than only looked up.
        /// </summary>
        public override void insert(Bravoza.Tuple pos, string value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert({1})",m_LogName,pos);
            }
            try
            {
                m_Admin.errorIfReadOnly();
                // The tuple must be built before prepareForWrite and before the buffer add that
                // stores it.
                insertToMyTuple(pos);
                m_Admin.prepareForWrite(this);
                stringBuffer().add(m_Tuple,value);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        public override void setValue(Bravoza.Tuple pos, string value)
        {
            try
            {
                setToMyTuple(pos);
                setValue(m_Tuple, value);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Writes by ITuple after checking read-only status and tuple validity; the value only
        /// reaches the buffer, not the wrapped data.
        /// </summary>
        public override void setValue(ITuple pos, string value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat(
                    "{0}: setValue({1}))",
                    m_LogName,((BaseTuple) pos).toLogString());
            }
            try
            {
                m_Admin.errorIfReadOnly();
                // Validity here means that every element in the tuple has a valid number; see
                // Tuple.isValid.
                if (!pos.isValid())
                    m_ErrorHandler.localError(
                        BravozaMessageCode.AM_InvalidUse,
                        "Invalid tuple.");
                // Must come before the buffer add, so the admin is told that this view has a
                // pending write.
                m_Admin.prepareForWrite(this);
                stringBuffer().add(pos,value);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        internal override int valueSize()
        {
            return 30;
        }
    }

    /// <summary>
    /// View whose cells hold elements of a range set, set and read by label; labels are mapped to
    /// element numbers before writing.
    /// </summary>
    sealed class StringElementDataView
        :
            ElementDataView
    {
        /// <summary>
        /// Sentinel that the element space returns for a label it does not know.
        /// </summary>
        private const int UndefinedElement = BaseElement.ElementNotPresent;

        private static readonly ILog logger =
            LogManager.GetLogger(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer =
            LogManager.GetLogger(
                "trace." +
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);


        public StringElementDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin,
                                       Filter filter,
                                       DataCallBack cb,
                                       int dimension, BaseSet range)
            :
            base(wrapped, admin, filter, cb, dimension, range)
        {
        }


        public override IElement createElementValue()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: createElementValue()",m_LogName);
            }
            return new Element(m_Range);
        }

        /// <summary>
        /// With insertIntoRange the label is added to the range, and its number is used; otherwise
        /// the label must already exist in the element space and belong to the range, or localError
        /// is reported.
        /// </summary>
        public override void insert(Bravoza.Tuple pos, string value,
                                    bool insertIntoRange)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat(
                    "{0}: insert<String>({1})",m_LogName,pos);
            }
            try
            {
                m_Admin.errorIfReadOnly();
                insertToMyTuple(pos);
                int nElNr;
                // Adding the label to the range makes both lookup checks in the else branch
                // unnecessary.
                if (insertIntoRange)
                    nElNr = m_Range.internalAddLabel(value);
                else
                {
                    // Looked up in the range's element space, which can hold labels outside the
                    // range; the inSet check below covers that case.
                    nElNr = m_Range.getElementSpace().getElement(value);
                    if (nElNr == UndefinedElement)
                        m_ErrorHandler.localError(
                            BravozaMessageCode.AM_Runtime,
                            "The label '" + value
                            + "' does not exist in the root set.");
                    else if (!m_Range.inSet(nElNr))
                        m_ErrorHandler.localError(
                            BravozaMessageCode.AM_Runtime,
                            "The element '" + value + "' is not in the set '"
                            + m_Range.Name + "'.");
                }
                // Only the element number is buffered, not the label string.
                m_Admin.prepareForWrite(this);
                elementBuffer().add(m_Tuple, nElNr);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// find fills m_Value for the tuple, and the label is read from it; returns null on an
        /// InternalException.
        /// </summary>
        public override string getString(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat(
                    "{0}: getString({1})",m_LogName,((BaseTuple) tuple).toLogString());
            }
            try
            {
                find(tuple);
                return m_Value.Label;
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
            return null;
        }

        /// <summary>
        /// The label is converted into m_Value before internalSetValue writes that element at the
        /// position.
        /// </summary>
        public override void setValue(ITuple pos, string value)
        {
            try
            {
                m_Value.assignLabel(value);
                internalSetValue(pos, m_Value);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        public override string getString(Bravoza.Tuple tuple)
        {
            try
            {
                setToMyTuple(tuple);
                return getString(m_Tuple);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
            return null;
        }

        /// <summary>
        /// The label is converted before the tuple, so a bad label is reported before any tuple
        /// conversion; both errors go to the same handler.
        /// </summary>
        public override void setValue(Bravoza.Tuple pos, string value)
        {
            try
            {
                m_Value.assignLabel(value);
                setToMyTuple(pos);
                internalSetValue(m_Tuple, m_Value);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Works like StringDataView.setValues, but the writer converts each string to an element
        /// number of m_Range.
        /// </summary>
        public override void setValues(string[] val)
        {
            tracer.DebugFormat("{0} : setValues",m_LogName);
            try
            {
                SetValuesInfo info = setValuesPrepare(val.Length);
                try
                {
                    FullDomainWriterStringToElNr writer =
                        new FullDomainWriterStringToElNr(
                            val, m_Range);
                    writer.init(m_LogName, m_IndexDomains,
                                val.Length,info.m_Blocksize,
                                m_Wrapped,
                                info.m_RequestNr, m_ErrorHandler,
                                m_Admin);
                    // Called after init and before the write, so the writer's range handling is
                    // set up before any value is converted.
                    writer.initRange();
                    writer.doSetValuesRMO();
                }
                finally
                {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Same as setValues in this class, but writes with doSetValuesCMO.
        /// </summary>
        public override void setValuesCMO(string[] val)
        {
            tracer.DebugFormat("{0} : setValues",m_LogName);
            try
            {
                SetValuesInfo info = setValuesPrepare(val.Length);
                try
                {
                    FullDomainWriterStringToElNr writer =
                        new FullDomainWriterStringToElNr(
                            val, m_Range);
                    writer.init(m_LogName, m_IndexDomains,
                                val.Length,info.m_Blocksize,
                                m_Wrapped,
                                info.m_RequestNr, m_ErrorHandler,
                                m_Admin);
                    writer.initRange();
                    writer.doSetValuesCMO();
                }
                finally
                {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        internal override string valuetype()
        {
            return "string element";
        }
    }

    /// <summary>
    /// Single-value element parameter accessed by label; the element held here is exposed through a
    /// ConstElement wrapper.
    /// </summary>
    sealed class StringElementScalar
        :
            ElementScalar
    {
        private static readonly ILog logger =
            LogManager.GetLogger(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer =
            LogManager.GetLogger(
                "trace." +
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public StringElementScalar(rapi4net.RAPI.IData wrapped, Session session,
                                     string name, BaseSet range)
            :
            base(wrapped, session, name, range)
        {
            // The stored element is built with the flag true, while createElementValue passes
            // false for the copies it returns.
            m_ElementValue = new Element(m_Range, true);
            m_ValueWrapper = new ConstElement(m_Session, m_ElementValue);
        }

        /// <summary>
        /// Returns a new element on the same range, not the stored m_ElementValue.
        /// </summary>
        public override IElement createElementValue()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: createElementValue",m_Name);
            }
            return new Element(m_Range, false);
        }

        /// <summary>
        /// Fetches the current value through retrieveValue before reading the label; returns null
        /// if an InternalException is handled.
        /// </summary>
        public override string String
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: asString",m_Name);
                }
                try
                {
                    retrieveValue();
                    return m_ElementValue.Label;
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
                return null;
            }
            set { setValue(value); }
        }

        /// <summary>
        /// Converts the label with assignLabel and then stores only the element number that
        /// results.
        /// </summary>
        public override void setValue(string value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue){0})",m_Name,value);
            }
            try
            {
                errorIfReadOnly();
                m_ElementValue.assignLabel(value);
                setElementNr(m_ElementValue.ElementNr);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        internal override string valuetype()
        {
            return "string element";
        }
    }

    /// <summary>
    /// Scalar inside a multidimensional admin whose value is an element of m_Range, set and read by
    /// label through the base class hooks.
    /// </summary>
    class StringElementScalarDataView
        :
            ElementScalarDataView
    {
        private const int UndefinedElement = BaseElement.ElementNotPresent;

        private static readonly ILog logger =
            LogManager.GetLogger(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer = LogManager.GetLogger(
            "trace." +
            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates the stored element and its read-only wrapper, mirroring StringElementScalar but
        /// taking the session from the admin.
        /// </summary>
        internal StringElementScalarDataView
            (rapi4net.RAPI.IData wrapped, MultiDimAdmin mda, Filter filter)
            : base(wrapped, mda, filter)
        {
            m_ElementValue = new Element(m_Range, true);
            m_ValueWrapper = new ConstElement(m_Admin.Session, m_ElementValue);
        }

        public override IElement createElementValue()
        {
            tracer.DebugFormat("{0}: createElementValue()",m_LogName);
            return new Element(m_Range, false);
        }

        /// <summary>
        /// Uses the same label lookup as StringElementDataView.insert: when the flag is set, the
        /// label is added to the range; otherwise it must exist in the element space and lie in the
        /// range, or localError is reported.
        /// </summary>
        protected override void internalSetStringValue(string value,
                                                       bool
                                                           bIfElementParameterInsertElemIntoRange)
        {
            tracer.DebugFormat(
                "{0}: internalSetStringValue({1})",
                m_LogName,value);
            int nElNr;
            if (bIfElementParameterInsertElemIntoRange)
                nElNr = m_Range.internalAddLabel(value);
            else
            {
                nElNr = m_Range.getElementSpace().getElement(value);
                if (nElNr == UndefinedElement)
                    m_ErrorHandler.localError(
                        BravozaMessageCode.AM_Runtime,
                        "The label '" + value + "' does not exist in the root set.");
                else if (!m_Range.inSet(nElNr))
                    m_ErrorHandler.localError(
                        BravozaMessageCode.AM_Runtime,
                        "The element '" + value + "' is not in the set '"
                        + m_Range.Name + "'.");
            }
            internalSetElementNumber(nElNr);
        }

        /// <summary>
        /// Returns the label of the stored element with no fetch; any retrieval is left to the base
        /// class caller.
        /// </summary>
        protected override string internalGetStringValue()
        {
            tracer.DebugFormat("{0}: internalGetStringValue()",m_LogName);
            return m_ElementValue.Label;
        }

        internal override string valuetype()
        {
            return "string element";
        }
    }

    /// <summary>
    /// Iterator over a string view whose current block holds string values.
    /// </summary>
    sealed class StringIterator
        :
            MultiDimIterator
    {
        private static readonly ILog tracer = LogManager.GetLogger(
            "trace." +
            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        internal StringIterator(MultiDimView parent)
            :
                base(parent)
        {
        }

        internal StringIterator
            (Filter filter, int dimension, MultiDimView parent)
            :
                base(parent, filter, dimension)
        {
        }

        /// <summary>
        /// Checks that the iterator is on a position before reading; unlike the view getters, it
        /// returns an empty string rather than null after an InternalException.
        /// </summary>
        public override string String
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: get_String()",m_Parent.m_LogName);
                }
                try
                {
                    onPosition();
                    return ((StringBlock)m_CurrentBlock).getValue(
                        m_CurrentPosition);
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
                // The empty string is returned only after the exception has gone to the handler.
                return "";
            }
        }

        /// <summary>
        /// Reads the block without onPosition, so the caller must already be on a valid position;
        /// wraps the value in double quotes.
        /// </summary>
        internal override string valueToString()
        {
            return "\"" +
                   ((StringBlock) m_CurrentBlock).getValue(m_CurrentPosition)
                   + "\"";
        }
    }

    /// <summary>
    /// Single string value held in m_Value.sval, with m_Default.sval as the default value.
    /// </summary>
    sealed class StringScalar
        :
            BaseScalar
    {
        private static readonly ILog logger = LogManager.GetLogger(
            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer = LogManager.GetLogger(
            "trace." +
            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public StringScalar(rapi4net.RAPI.IData wrapped, Session session, string name)
            :
            base(wrapped, session, name)
        {
        }

        /// <summary>
        /// Setting the default goes through setValue, so m_Card becomes 0 and handleNewValue runs
        /// if the value changes.
        /// </summary>
        public override void empty()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: empty",m_Name);
            }
            setValue(m_Default.sval);
        }

        /// <summary>
        /// Reads through the String property, so it fetches the value; the output looks like name:
        /// "text".
        /// </summary>
        public override string ToString()
        {
            return Name + ": \"" + String + "\"";
        }

        public override ValueType ValueType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: get_valueType",m_Name);
                }
                return ValueType.vtString;
            }
        }

        public override string String
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: get_asString",m_Name);
                }
                try
                {
                    retrieveValue();
                    return m_Value.sval;
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
                return null;
            }
            set { setValue(value); }
        }

        /// <summary>
        /// A write that matches the stored string is ignored; otherwise m_Card is 0 for the default
        /// and 1 for anything else, and handleNewValue is called.
        /// </summary>
        public override void setValue(string value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue({0})",m_Name,value);
            }
            try
            {
                errorIfReadOnly();
                // Compares with Equals on the stored string, so the stored sval must not be null
                // here.
                if (!m_Value.sval.Equals(value))
                {
                    // Example: with a default of "" (empty), setting "x" gives m_Card 1, and
                    // setting "" again gives m_Card 0.
                    if (value.Equals(m_Default.sval))
                        m_Card = 0;
                    else
                        m_Card = 1;
                    m_Value.sval = value;
                    handleNewValue();
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }
    }

    /// <summary>
    /// Callback that passes element data on to the shared element array given at construction.
    /// </summary>
    sealed class SubSetCallBack
        :
            LabelRootSetCallBack
    {
        public SubSetCallBack(SharedElementArray sharedElementArray)
            :
                base(sharedElementArray)
        {
        }

        /// <summary>
        /// Passes every argument through unchanged.
        /// </summary>
        public override void onData(int requestNr, int offset, int[] elements,
                                    Status status)
        {
            m_Shared.onData(requestNr, offset, elements, status);
        }
    }

    /// <summary>
    /// Single double value held in m_Value.dval, with m_Default.dval as the default value.
    /// </summary>
    sealed class DoubleScalar
        :
            BaseScalar
    {
        private static readonly ILog logger =
            LogManager.GetLogger(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer =
            LogManager.GetLogger(
                "trace." +
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public DoubleScalar(rapi4net.RAPI.IData wrapped, Session session, string name)
            :
            base(wrapped, session, name)
        {
        }

        /// <summary>
        /// Reads through the Double property, so the value is fetched first.
        /// </summary>
        public override string ToString()
        {
            return Name + ": " + Double.ToString();
        }

        public override void empty()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: empty()",m_Name);
            }
            setValue(m_Default.dval);
        }

        public override ValueType ValueType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: getValueType()",m_Name);
                }
                return ValueType.vtDouble;
            }
        }

        /// <summary>
        /// A negative m_Card forces the write even when the value equals the stored one; otherwise
        /// equal values are ignored. Example: with default 0, setValue(5) gives m_Card 1 and
        /// setValue(0) gives m_Card 0.
        /// </summary>
        public override void setValue(double value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue()",m_Name);
            }
            try
            {
                errorIfReadOnly();
                // Exact floating-point comparison; any change in bits counts as a new value.
                if ((m_Card < 0)
                        ||
                        (m_Value.dval != value))
                {
                    if (value == m_Default.dval)
                        m_Card = 0;
                    else
                        m_Card = 1;
                    m_Value.dval = value;
                    handleNewValue();
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Widens to double and uses the double overload, including its m_Card handling.
        /// </summary>
        public override void setValue(int value)
        {
            setValue((double) value);
        }

        /// <summary>
        /// The getter fetches through retrieveValue and returns 0 after a handled
        /// InternalException; a caller cannot tell that from a stored zero.
        /// </summary>
        public override double Double
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: get_Double",m_Name);
                }
                try
                {
                    retrieveValue();
                    return m_Value.dval;
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
                return 0;
            }
            // The setter ignores a value equal to the stored one, with no m_Card < 0 check, and
            // otherwise sets m_Card and calls handleNewValue like setValue.
            set
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: set_Double",m_Name);
                }
                try
                {
                    errorIfReadOnly();
                    if (m_Value.dval != value)
                    {
                        if (value == m_Default.dval)
                            m_Card = 0;
                        else
                            m_Card = 1;
                        m_Value.dval = value;
                        handleNewValue();
                    }
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
            }
        }
    }

    /// <summary>
    /// Position in a multidimensional domain: one element per dimension, each tied to the set of
    /// that dimension, registered with the session when created.
    /// </summary>
    sealed class Tuple
        :
            BaseTuple, ITuple
    {
        /// <summary>
        /// Holds one element per dimension; index i belongs to sets[i] from the constructor.
        /// </summary>
        internal Element[] m_Elements;

        internal int m_Dimension;

        internal Session m_Session;

        internal ErrorHandler m_ErrorHandler;

        private static readonly ILog tracer =
            LogManager.GetLogger(
                "trace." +
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Zero-dimensional tuple with an empty element array; it still registers with the session.
        /// </summary>
        public Tuple(Session session)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("ctor");
            }
            m_Session = session;
            m_Dimension = 0;
            m_Elements = new Element[0];
            m_Session.registerTuple(this);
            m_ErrorHandler = new ErrorHandler(session, "Tuple");
        }

        /// <summary>
        /// sets must have at least dimension entries; each slot gets an IntElement when the set's
        /// element space is integer, and an Element otherwise.
        /// </summary>
        public Tuple(Session session, int dimension, BaseSet[] sets)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("ctor");
            }
            m_Session = session;
            m_Dimension = dimension;
            m_Elements = new Element[dimension];
            for (int j = 0; j < dimension; j++)
            {
                // The element subtype follows the kind of element space, so integer-labelled sets
                // get IntElement.
                if (sets[j].getElementSpace().isInteger())
                    m_Elements[j] = new IntElement(sets[j], true);
                else
                    m_Elements[j] = new Element(sets[j], true);
            }
            m_Session.registerTuple(this);
            m_ErrorHandler = new ErrorHandler(session, "Tuple");
        }

        /// <summary>
        /// Drops the references without calling internalClose or unregistering from the session.
        /// </summary>
        internal void dtor()
        {
            m_Elements = null;
            m_Session = null;
        }

        /// <summary>
        /// Joins the elements with commas in parentheses, for example (a,b,c) for dimension 3, and
        /// () for dimension 0.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("(");
            for (int j = 0; j < (m_Dimension - 1); j++)
            {
                sb.Append(m_Elements[j]);
                sb.Append(",");
            }
            if (m_Dimension > 0)
                sb.Append(m_Elements[m_Dimension - 1]);
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as ToString but with element numbers, for example (4,7).
        /// </summary>
        public string toLogString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("(");
            for (int j = 0; j < (m_Dimension - 1); j++)
            {
                sb.Append(m_Elements[j].ElementNr);
                sb.Append(",");
            }
            if (m_Dimension > 0)
                sb.Append(m_Elements[m_Dimension - 1].ElementNr);
            sb.Append(")");
            return sb.ToString();
        }

        public void close()
        {
            try
            {
                internalClose();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// True when every element has a valid number; a zero-dimensional tuple is always valid.
        /// </summary>
        public bool isValid()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("isValid");
            }
            int i;
            for (i = 0; i < m_Dimension; i++)
            {
                if (!m_Elements[i].validNumber())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new tuple on the same sets and session, then copies element numbers; the copy
        /// is registered with the session like any new tuple.
        /// </summary>
        public ITuple clone()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("clone");
            }
            BaseSet[] sets = new BaseSet[m_Dimension];
            int i;
            for (i = 0; i < m_Dimension; i++)
            {
                sets[i] = m_Elements[i].m_Set;
            }
            // The new tuple starts with fresh elements, so the numbers must be copied in the loop
            // below.
            Tuple aCopy = new Tuple(m_Session, m_Dimension, sets);
            for (i = 0; i < m_Dimension; i++)
            {
                aCopy.m_Elements[i].ElementNr = m_Elements[i].ElementNr;
            }
            return aCopy;
        }

        /// <summary>
        /// Takes each element from another tuple of the same dimension through assignOtherElement;
        /// a dimension mismatch is reported through localError.
        /// </summary>
        public void copy(ITuple tup)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("copy");
            }
            try
            {
                // Checked before the loop because the loop indexes both tuples up to m_Dimension.
                if (tup.Dimension != m_Dimension)
                {
                    m_ErrorHandler.localError(
                        BravozaMessageCode.AM_InvalidUse,
                        "The dimension of the tuple (" + tup.Dimension +
                        ") does not match the dimension of the data (" +
                        m_Dimension + ").");
                }
                for (int k = 0; k < m_Dimension; k++)
                {
                    m_Elements[k].assignOtherElement(tup[k]);
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        public void setTuple(Bravoza.Tuple tup)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("setTuple");
            }
            try
            {
                fromTuple(tup);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Calls internalClose on the set of every element, then asks the session to close this
        /// tuple.
        /// </summary>
        internal void internalClose()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("internalClose");
            }
            foreach (Element val in m_Elements)
                val.m_Set.internalClose();
            m_Session.closeTuple(this);
        }

        /// <summary>
        /// No bounds check; an index outside the array throws the runtime's index exception rather
        /// than a localError.
        /// </summary>
        public BaseElement internalGetElement(int index)
        {
            return m_Elements[index];
        }

        /// <summary>
        /// Sets each element's label from the public tuple's arguments: type 0 uses the string
        /// label, type 1 the integer label, and any other type leaves the element unchanged.
        /// </summary>
        internal void fromTuple(Bravoza.Tuple tup)
        {
            if (tup.m_Args.Length != m_Dimension)
                m_ErrorHandler.localError(
                    BravozaMessageCode.AM_InvalidUse,
                    "The dimension of the tuple (" + tup.m_Args.Length +
                    ") does not match the dimension of the data (" +
                    m_Dimension + ").");
            for (int i = 0; i < m_Dimension; i++)
            {
                // The argument type code selects which stored field is used as the label.
                switch (tup.m_Args[i].m_type)
                {
                    case 0:
                        m_Elements[i].internalSetLabel(tup.m_Args[i].m_s);
                        break;
                    case 1:
                        m_Elements[i].internalSetLabel(tup.m_Args[i].m_i);
                        break;
                }
            }
        }

        /// <summary>
        /// Like fromTuple, but adds labels through internalAddLabel instead of only setting
        /// existing ones.
        /// </summary>
        internal void insertTuple(Bravoza.Tuple tup)
        {
            if (tup.m_Args.Length != m_Dimension)
                m_ErrorHandler.localError(
                    BravozaMessageCode.AM_InvalidUse,
                    "The dimension of the tuple (" + tup.m_Args.Length +
                    ") does not match the dimension of the data (" +
                    m_Dimension + ").");
            for (int i = 0; i < m_Dimension; i++)
            {
                switch (tup.m_Args[i].m_type)
                {
                    case 0:
                        m_Elements[i].internalAddLabel(tup.m_Args[i].m_s);
                        break;
                    case 1:
                        m_Elements[i].internalAddLabel(tup.m_Args[i].m_i);
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the mapping from temporary to new element numbers to every element.
        /// </summary>
        internal void renumber(int[] temporaryToNewElNrs)
        {
            foreach (Element val in m_Elements)
                val.renumber(temporaryToNewElNrs);
        }

        public int Dimension
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.Debug("getDimension");
                }
                return m_Dimension;
            }
        }

        public bool Readonly
        {
            get { return false; }
        }

        /// <summary>
        /// Indexes at or above m_Dimension are reported through localError and yield null; negative
        /// indexes are not checked here.
        /// </summary>
        public IElement this[int index]
        {
            get
            {
                try
                {
                    if (index < m_Dimension)
                        return m_Elements[index];
                    m_ErrorHandler.localError(
                        BravozaMessageCode.AM_InvalidUse, "The index is too high.");
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a new array of element numbers, one per dimension; StringDataView.getString
        /// passes it to find.
        /// </summary>
        public int[] getSendTuple()
        {
            int[] ret = new int[m_Dimension];
            for (int j = 0; j < m_Dimension; j++)
            {
                ret[j] = m_Elements[j].ElementNr;
            }
            return ret;
        }
    }
}
