using System;
using System.Reflection;

using log4net;

using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
    /// Integer element valued multi-dimensional parameter data-cube.
    ///
    internal sealed class IntElementDataView : ElementDataView
    {
        private static readonly log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly log4net.ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod()?.DeclaringType);

        public IntElementDataView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin,
                                    Filter filter, DataCallBack cb,
                                    int dimension, BaseSet range)
          : base(wrapped, admin, filter, cb, dimension, range)
        { }

        public override IElement createElementValue()
        {
            if(tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: createElementValue()", m_LogName);
            return new IntElement (m_Range);
        }

        ///<summary>
        /// Insert a new element into the set using the specified tuple as index and
        /// the specified integer value as element value. Insert into the set specified by the
        /// range if the value is not in the set.<p>
        /// Throws an InternalException when value is not a valid integer
        /// label, or isn't a member of the set of elements for this element parameter
        /// or if the admin is readonly, or when(parent) could not be found anymore.
        ///</summary>
        public override void insert(Bravoza.Tuple pos, int value, bool insertIntoRange)
        {
            if(tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: insert<int>({1})", m_LogName, pos);
            try {
                m_Admin.errorIfReadOnly();
                insertToMyTuple(pos);
                // By default the label is only converted to an element number. If insertIntoRange
                // is set, internalAddLabel may create it in the range and returns the number to
                // use.
                int elnr = value + IntegerElementSpace.IE_OFFSET;
                if(insertIntoRange)
                  elnr = m_Range.internalAddLabel(value);
                else
                  if(!m_Range.inSet(elnr))
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The element '" + value + "' is not in the set '" + m_Range.Name + "'.");

                // Prepares the admin for writing before the value is added to the buffer at
                // m_Tuple, which insertToMyTuple has set.
                m_Admin.prepareForWrite(this);
                elementBuffer().add(m_Tuple, elnr);
            }
            catch(InternalException e) {
                m_ErrorHandler.handleException(e);
            }
        }

        ///<summary>
        /// Returns the integer value of a multi dimensional element parameter. This method behaves the same as <code>asInt()</code>.
        ///</summary>
        public override int getInt(ITuple tuple)
        {
            if(tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: getInt({1})", m_LogName, ((BaseTuple)tuple).toLogString());
            try {
                find(tuple);
                return this.m_Value.IntLabel;
            }
            catch(InternalException e){
                m_ErrorHandler.handleException(e);
                return 0; //unreachable
            }
        }

        ///<summary>
        /// Sets the value of a multi dimensional element parameter for the tuple
        /// denoted by the given element number.
        ///</summary>
        public override void setValue(ITuple pos, int value)
        {
            try {
                // The label is converted before writing, so an invalid label fails before any data
                // changes.
                this.m_Value.internalSetLabel(value);
                this.internalSetValue(pos, m_Value);
            }
            catch(InternalException e) {
              m_ErrorHandler.handleException(e);
            }
        }

        ///<summary>
        ///Returns the integer value of a multi dimensional element parameter. This method behaves the same as <code>asInt()</code>.<p>
        ///Throws an InternalException when the number of indices equals 0.
        ///</summary>
        public override int getInt(Bravoza.Tuple tuple)
        {
            try {
                setToMyTuple(tuple);
                return this.getInt((ITuple)m_Tuple);
            }
            catch(InternalException e){
                m_ErrorHandler.handleException(e);
                return 0; //unreachable
            }
        }

        ///<summary>
        ///Sets the value of a multi dimensional element parameter for the tuple denoted by the given text.<p>
        ///Throws an InternalException when the text does not correspond with a valid integer label.
        ///</summary>
        public override void setValue(Bravoza.Tuple pos, int value)
        {
            try {
              m_Value.internalSetLabel(value);
              setToMyTuple(pos);
              this.internalSetValue(m_Tuple, m_Value);
            }
            catch(InternalException e) {
              m_ErrorHandler.handleException(e);
            }
        }

        ///<summary>
        /// Sets multiple values of this element parameter data-cube.
        ///</summary>
        ///<param name="val">Values to be written into the parameter data-cube. The array used is expected to
        /// address the multi-dimensional data-cube in a row-major representation.
        ///<br>For instance for a two-dimensional index space, the mapping [1..20]*[1..50] would expect val
        /// to have 20*50 entries, where val[0] -> [1,1], val[1] -> [1,2],... [20,50] -> val[20*50-1]</param>
        public override void setValues(int[] val)
        {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try {
                // setValuesPrepare reserves buffer space. It is returned after the write, also
                // when an exception is thrown.
                SetValuesInfo info = setValuesPrepare(val.Length);
                try {
                    // The writer converts integer labels to element numbers of m_Range, and initRange
                    // must run before writing.
                    FullDomainWriterIntToElNr fdw= new FullDomainWriterIntToElNr(val, m_Range);
                    fdw.init(m_LogName, m_IndexDomains, val.Length, info.m_Blocksize, m_Wrapped, info.m_RequestNr,
                             m_ErrorHandler,  m_Admin);
                    fdw.initRange();
                    // The values are written in row-major order: the last index changes fastest.
                    fdw.doSetValuesRMO();
                } finally {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            }
            catch(InternalException e){
              m_ErrorHandler.handleException(e);
            }
        }

        ///<summary>
        /// Sets multiple values of this element parameter data-cube.
        ///</summary>
        ///<param name="val">Values to be written into the parameter data-cube. The array used is expected to
        /// address the multi-dimensional data-cube in a column-major representation.
        ///<br>For instance for a two-dimensional index space, the mapping [1..20]*[1..50] would expect val
        /// to have 20*50 entries, where val[0] -> [1,1], val[1] -> [2,1],... [20,50] -> val[20*50-1]</param>
        public override void setValuesCMO(int[] val)
        {
            tracer.DebugFormat("{0} : setValues", m_LogName);
            try {
                SetValuesInfo info = setValuesPrepare(val.Length);
                try {
                    FullDomainWriterIntToElNr fdw = new FullDomainWriterIntToElNr(val, m_Range);
                    fdw.init(m_LogName, m_IndexDomains, val.Length, info.m_Blocksize, m_Wrapped, info.m_RequestNr,
                             m_ErrorHandler,  m_Admin);
                    fdw.initRange();
                    // The values are written in column-major order: the first index changes fastest.
                    fdw.doSetValuesCMO();
                } finally {
                    m_Admin.Session.returnBufferSize(info.m_ReservedBuffer);
                }
            }
            catch(InternalException e){
                m_ErrorHandler.handleException(e);
            }
        }

        internal override String valuetype() { return "integer element"; }
    }
} // namespace Bravoza.core
