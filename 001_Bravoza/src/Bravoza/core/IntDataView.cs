/*
 * Integer-valued view over a wrapped remote data object, built on MultiDimView. Single-value
 * writes go into an IntBuffer created on first use, after the admin has checked read-only state
 * and prepared for writing. Whole-domain writes skip that buffer and pass the array to a
 * FullDomainWriterIntToInt. Reads call prepareForRead on the admin and then call find on the
 * wrapped object for one tuple. InternalExceptions go to the error handler, and methods that must
 * return a value fall back to 0 when the handler returns.
 */
using log4net;
using System.Reflection;
using Bravoza;
using rapi4net.RAPI;

namespace Bravoza.core {
    internal sealed class IntDataView : MultiDimView {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        public IntDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin, Filter filter, DataCallBack cb, int dimension)
            : base(wrapped, admin, filter, cb, dimension) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: ctor()", m_LogName);
            }
        }

        /// <summary>
        /// The buffer is created lazily in the shared m_Buffer field and cast back on every use, so
        /// only an IntBuffer may be stored there for this view.
        /// </summary>
        IntBuffer intBuffer() {
            if (m_Buffer == null) {
                m_Buffer = new IntBuffer(this);
            }
            return (IntBuffer)m_Buffer;
        }

        public override ValueType ValueType {
            get {
                if (tracer.IsDebugEnabled) {
                    tracer.DebugFormat("{0}: get_ValueType", m_LogName);
                }
                return ValueType.vtInteger;
            }
        }

        /// <summary>
        /// Without a filter the iterator covers the whole view; with one, it is restricted by the
        /// filter along dimension dim.
        /// </summary>
        internal override MultiDimIterator newIter(Filter filter, int dim) {
            if (filter == null) {
                return new IntIterator(this);
            } else {
                return new IntIterator(filter, dim, this);
            }
        }

        /// <summary>
        /// Writes the full domain in one call. The buffer reserved by setValuesPrepare is returned
        /// also when an InternalException goes to the error handler.
        /// </summary>
        public override void setValues(int[] val) {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try {
                // setValuesPrepare receives the array length and returns the reservation, block
                // size and request number that the writer's init needs.
                SetValuesInfo info = setValuesPrepare(val.Length);
                try {
                    FullDomainWriterIntToInt dw = new FullDomainWriterIntToInt(val);
                    dw.init(m_LogName, m_IndexDomains, val.Length, info.m_Blocksize, m_Wrapped, info.m_RequestNr, m_ErrorHandler, m_Admin);
                    dw.doSetValuesRMO();
                } finally {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Runs the same sequence as setValues, including the buffer return in finally; only the
        /// final transfer call differs.
        /// </summary>
        public override void setValuesCMO(int[] val) {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try {
                SetValuesInfo info = setValuesPrepare(val.Length);
                try {
                    FullDomainWriterIntToInt dw = new FullDomainWriterIntToInt(val);
                    dw.init(m_LogName, m_IndexDomains, val.Length, info.m_Blocksize, m_Wrapped, info.m_RequestNr, m_ErrorHandler, m_Admin);
                    dw.doSetValuesCMO();
                } finally {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override int getInt(Bravoza.Tuple tuple) {
            try {
                // The public Tuple is first mapped into the view's own m_Tuple, and the ITuple
                // overload then performs the read.
                setToMyTuple(tuple);
                return getInt(m_Tuple);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
            return default(int);
        }

        public override int getInt(ITuple tuple) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: getInt({1})", m_LogName, ((BaseTuple)tuple).toLogString());
            }
            try {
                m_Admin.prepareForRead();
                if (logger.IsInfoEnabled) {
                    logger.InfoFormat("{0}: wrapped.find()", m_LogName);
                }
                // find fills val through a ref parameter inside the delegate handed to safeCall
                // under the name "find"; only the ival field is used because this view holds
                // integers.
                Valuerecord val = new rapi4net.RAPI.Value();
                m_ErrorHandler.safeCall(
                    delegate(ref Status status) {
                        m_Wrapped.find(((Tuple)tuple).getSendTuple(), ref val, ref status);
                    }
                    , "find"
                );
                return val.ival;
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
                return default(int);
            }
        }

        public override void insert(Bravoza.Tuple pos, int value) {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: insert({1})", m_LogName, pos);
            }
            try {
                m_Admin.errorIfReadOnly();
                // insert maps its position with insertToMyTuple where setValue uses setToMyTuple;
                // in both cases the value is then buffered under m_Tuple after prepareForWrite.
                insertToMyTuple(pos);
                m_Admin.prepareForWrite(this);
                intBuffer().add(m_Tuple, value);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override void setValue(Bravoza.Tuple pos, int value) {
            try {
                setToMyTuple(pos);
                setValue(m_Tuple, value);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        public override void setValue(ITuple pos, int value) {
            try {
                if (tracer.IsDebugEnabled) {
                    tracer.DebugFormat("{0}: setValue({1})", m_LogName, ((BaseTuple)pos).toLogString());
                }
                m_Admin.errorIfReadOnly();
                // An invalid tuple is reported as AM_InvalidUse through localError.
                if (!pos.isValid()) {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid tuple.");
                }
                m_Admin.prepareForWrite(this);
                intBuffer().add(pos, value);
            } catch (InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        internal override int valueSize() {
            if (tracer.IsDebugEnabled) {
                tracer.DebugFormat("{0}: valueSize()", m_LogName);
            }
            // Size of one value in bytes, which is 4 for int.
            return sizeof(int);
        }
    }
}
