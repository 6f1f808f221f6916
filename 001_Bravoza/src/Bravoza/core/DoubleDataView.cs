/*
 * Implements a multidimensional data view whose values are doubles. Single-value writes go through
 * an optional read-only check, tuple conversion and prepareForWrite, then land in a DoubleBuffer
 * that is created lazily and kept in the shared m_Buffer field. Whole-array writes skip that
 * buffer: they reserve buffer space with setValuesPrepare, stream the array through a full-domain
 * writer, and hand the reservation back in a finally block. Reads call prepareForRead and then
 * fetch a single value from the wrapped data through the error handler. Int inputs are widened to
 * double before they are stored.
 */
using System;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
    internal sealed class DoubleDataView : MultiDimView
    {
        #region constructor/destructor
        private static new readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static new readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public DoubleDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin, Filter filter, DataCallBack cb, int dimension)
            : base(wrapped, admin, filter, cb, dimension)
        {
            if (tracer.IsDebugEnabled) tracer.DebugFormat("{0} : ctor", m_LogName);
        }
        #endregion

        /// <summary>
        /// Creates the DoubleBuffer on first use and reuses it afterwards; the cast assumes nothing
        /// else has put a different buffer type into m_Buffer.
        /// </summary>
        private DoubleBuffer doubleBuffer()
        {
            if (m_Buffer == null)
            {
                m_Buffer = new DoubleBuffer(this);
            }
            return (DoubleBuffer)m_Buffer;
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
                return ValueType.vtDouble;
            }
        }
        /// <summary>
        /// A null filter gives an iterator over the whole view; otherwise the filter and dimension
        /// are passed on to the iterator.
        /// </summary>
        internal override MultiDimIterator newIter(Filter filter, int dim)
        {
            if (filter == null)
            {
                return new DoubleIterator(this);
            }
            else
            {
                return new DoubleIterator(filter, dim, this);
            }
        }
        #endregion 
        #region Overrides from MultiDimView
        public override void setValues(double [] val)
        {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try
            {
                // Reserves buffer space for val.Length values and returns the block size, request
                // number and reserved amount used below. A null array throws
                // NullReferenceException here, and the InternalException handler does not catch
                // it.
                SetValuesInfo svInfo = setValuesPrepare(val.Length);
                try
                {
                    // The writer holds the double array and, once initialised with the index
                    // domains, length, block size, wrapped data and request number, performs the
                    // whole transfer.
                    FullDomainWriterDoubleToDouble handler = new FullDomainWriterDoubleToDouble(val);
                    handler.init(m_LogName, m_IndexDomains, val.Length, 
                        svInfo.m_Blocksize, m_Wrapped, svInfo.m_RequestNr, 
                        m_ErrorHandler, m_Admin);
                    // This is the RMO variant; setValuesCMO below has the same steps but calls
                    // doSetValuesCMO.
                    handler.doSetValuesRMO();
                }
                finally
                {
                    // The reserved size is returned whether the write succeeds or throws.
                    m_Admin.Session.returnBufferSize(svInfo.m_ReservedBuffer);
                }
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }

        public override void setValues(int[] val)
        {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try
            {
                SetValuesInfo svInfo = setValuesPrepare(val.Length);
                try
                {
                    // Same flow as the double overload, except that this writer takes an int array
                    // so the values can be converted to double.
                    FullDomainWriterIntToDouble handler = new FullDomainWriterIntToDouble(val);
                    handler.init(m_LogName, m_IndexDomains, val.Length,
                        svInfo.m_Blocksize, m_Wrapped, svInfo.m_RequestNr,
                        m_ErrorHandler, m_Admin);
                    handler.doSetValuesRMO();
                }
                finally
                {
                    m_Admin.Session.returnBufferSize(svInfo.m_ReservedBuffer);
                }
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        public override void setValuesCMO(double[] val)
        {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try
            {
                SetValuesInfo svInfo = setValuesPrepare(val.Length);
                try
                {
                    FullDomainWriterDoubleToDouble handler = new FullDomainWriterDoubleToDouble(val);
                    handler.init(m_LogName, m_IndexDomains, val.Length,
                        svInfo.m_Blocksize, m_Wrapped, svInfo.m_RequestNr,
                        m_ErrorHandler, m_Admin);
                    // Only this call differs from setValues(double[]).
                    handler.doSetValuesCMO();
                }
                finally
                {
                    m_Admin.Session.returnBufferSize(svInfo.m_ReservedBuffer);
                }
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }

        public override void setValuesCMO(int[] val)
        {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try
            {
                SetValuesInfo svInfo = setValuesPrepare(val.Length);
                try
                {
                    FullDomainWriterIntToDouble handler = new FullDomainWriterIntToDouble(val);
                    handler.init(m_LogName, m_IndexDomains, val.Length,
                        svInfo.m_Blocksize, m_Wrapped, svInfo.m_RequestNr,
                        m_ErrorHandler, m_Admin);
                    // Int array written through the CMO variant of the int-to-double writer.
                    handler.doSetValuesCMO();
                }
                finally
                {
                    m_Admin.Session.returnBufferSize(svInfo.m_ReservedBuffer);
                }
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }

        #endregion


        #region Variable.Read
        public override double getDouble(Bravoza.Tuple tuple)
        {
            try
            {
                // setToMyTuple prepares m_Tuple from the caller's tuple, and the read then goes
                // through m_Tuple.
                setToMyTuple(tuple);
                return getDouble(m_Tuple);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
            // Reached only if handleException returns instead of throwing, so the caller gets 0.
            return 0;
        }
        public override double getDouble(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
            {
                // The cast to BaseTuple runs only when tracing is on; a tuple of another type then
                // throws InvalidCastException.
                tracer.DebugFormat("{0}: findDouble({1})", m_LogName, ((BaseTuple)tuple).toLogString());
            }
            try
            {
                // Puts the admin into read mode before the wrapped data is queried.
                m_Admin.prepareForRead();
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("{0}: wrapped.find()", m_LogName);
                }
                // The record is passed by reference to find, which fills it; only its dval field
                // is read afterwards.
                Valuerecord val = new Value();
                m_ErrorHandler.safeCall(
                    delegate(ref Status status)
                    {
                        // The tuple must actually be a Tuple so that getSendTuple can be called;
                        // any other ITuple throws InvalidCastException, which the
                        // InternalException handler does not catch.
                        m_Wrapped.find(((Tuple)tuple).getSendTuple(), ref val, ref status);
                    },
                    "find");
                return val.dval;
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
                return (0);
            }
        }
        #region Conversion of 'int' <--> 'double'
        public override void insert(Bravoza.Tuple pos, double value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<conv,double>({1})", m_LogName, pos);
            }
            try
            {
                // insert does the read-only check itself, before the tuple is converted, because
                // it does not delegate to setValue(ITuple, double).
                m_Admin.errorIfReadOnly();
                insertToMyTuple(pos);
                // prepareForWrite is called before every buffered add; the value reaches the
                // buffer only after this step.
                m_Admin.prepareForWrite(this);
                doubleBuffer().add(m_Tuple, value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        public override void setValue(Bravoza.Tuple pos, double value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue<conv,double>({1})", m_LogName, pos);
            }
            try
            {
                // Converts to m_Tuple and then delegates to the ITuple overload, which does the
                // read-only check, the validity check and the buffering.
                setToMyTuple(pos);
                setValue(m_Tuple, value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        public override void setValue(ITuple pos, double value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue<reg,double>({1})", m_LogName, ((BaseTuple)pos).toLogString());
            }
            try
            {
                m_Admin.errorIfReadOnly();
                // An invalid tuple is reported through localError ahead of the write preparation.
                if (!pos.isValid())
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid tuple.");
                }
                m_Admin.prepareForWrite(this);
                // The value is only buffered here; it reaches the wrapped data when the buffer is
                // processed later.
                doubleBuffer().add(pos, value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }

        /// <summary>
        /// Like the double overload, this one calls errorIfReadOnly itself before
        /// buffering.
        /// </summary>
        public override void insert(Bravoza.Tuple pos, int value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: insert<conv,int>({1})", m_LogName, pos);
            }
            try
            {
                m_Admin.errorIfReadOnly();
                insertToMyTuple(pos);
                m_Admin.prepareForWrite(this);
                // Widening int to double is exact for every int, since a double holds 53
                // significant bits; for example 2147483647 becomes 2147483647.0.
                double dbl = (double)value;
                doubleBuffer().add(m_Tuple, dbl);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        public override void setValue(Bravoza.Tuple pos, int value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue<conv,int>({1})", m_LogName, pos);
            }
            try
            {
                setToMyTuple(pos);
                // Delegates to setValue(ITuple, int), which does the conversion to double.
                setValue(m_Tuple, value);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        public override void setValue(ITuple pos, int value)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: setValue<reg, int>({1})", m_LogName, ((BaseTuple)pos).toLogString());
            }
            try
            {
                m_Admin.errorIfReadOnly();
                if (!pos.isValid())
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Invalid tuple.");
                }
                m_Admin.prepareForWrite(this);
                // Same widening as in insert, so a value stored through int reads back as the same
                // whole number from getDouble.
                double dbl = (double)value;
                doubleBuffer().add(pos, dbl);
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Each value takes 8 bytes, the size of a double.
        /// </summary>
        internal override int valueSize() { return (8); }
    }


}
