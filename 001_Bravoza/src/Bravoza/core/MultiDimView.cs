/*
 * Represents a multidimensional data view backed by a wrapped RAPI data object and creates
 * iterators over it. The constructor reduces the admin's index domains to the positions a filter
 * leaves free. createIter opens a host iterator, wires a callback to the new iterator's shared
 * data and sizes its block read-ahead. Writes go through a buffer prepared by setValuesPrepare and
 * flushed by the admin, while the cardinality is cached and cleared on change.
 */
using System;
using System.Reflection;
using System.Text;
using log4net;
using rapi4net.RAPI;
using Spring.Threading;

namespace Bravoza.core
{
	/// <summary>
	/// This class implements Bravoza.IMultiDimView using RAPI
	/// </summary>
    internal abstract class MultiDimView : BaseView
	{
        internal const int MAX_DIM = 32;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.ToString());

		/// <summary>
		/// Number of free positions, which is the width of m_ElementSpaces, m_IndexDomains and
		/// every tuple.
		/// </summary>
		internal int m_Dimension;

		internal DataCallBack m_DataCallBack;						// wrapped data callback for SetValues
		/// <summary>
		/// Element space for each free position; tupleCompatible checks tuples against these.
		/// </summary>
		internal ElementSpace[] m_ElementSpaces;
		internal BaseSet[] m_IndexDomains;
        protected Tuple m_Tuple;						// buffer for keeping the tuple on which the operation works
        protected ConstTuple m_TupleWrapper;
		internal BufferBase m_Buffer;							// when within a SetValues operation, this contains the buffer used for the setValue operation; set null as soon as these values are send.

		/// <summary>
		/// Subclass factory for the value-typed iterator, where dim is the number of free
		/// positions.
		/// </summary>
		internal abstract MultiDimIterator newIter(Filter filter, int dim);

        /// <summary>
        /// Bytes per value in a write message, used by setValuesPrepare to size tuples.
        /// </summary>
        internal abstract int valueSize();

		// - construction, destruction --------------------------------------------------------------

        public MultiDimView(rapi4net.RAPI.IData wrapped, MultiDimAdmin admin, Filter filter, DataCallBack cb, int dimension)
            : base(wrapped, admin, filter)
		{
			m_DataCallBack = cb;
            m_Dimension = dimension;
            m_ElementSpaces = new ElementSpace[m_Dimension];
			m_IndexDomains = new BaseSet[m_Dimension];

			// Domains are filled only when a filter is given. Each admin position that is not
			// fixed takes the filter's domain or the admin's, raises its reference count and
			// records its element space in the next slot. Example: admin dimension 3 with position
			// 0 fixed puts positions 1 and 2 into slots 0 and 1. Without a filter, the arrays are
			// allocated but not filled here.
			int j = 0;
			if (m_Filter != null)
			{
				for (int i = 0; i < m_Admin.m_Dimension; ++i)
					if (!m_Filter.isFixed(i))
					{
						if (m_Filter.getDomain(i) == null)
							m_IndexDomains[j] = m_Admin.m_IndexDomains[i];
						else
							m_IndexDomains[j] = (BaseSet)m_Filter.getDomain(i);

						m_IndexDomains[j].increaseRefCnt();
						m_ElementSpaces[j] = m_IndexDomains[j].m_ElementSpace;
					       ++j;
					}
			}
		}

        /// <summary>
        /// A pending buffer is flushed first if this view is the admin's current writer, and then
        /// removed. After that the references are released, the host data object is closed and the
        /// view leaves the admin.
        /// </summary>
        public override void close()
        {
            if (logger.IsInfoEnabled)
                logger.InfoFormat("{0}: close()", m_LogName);

            try
            {
                if (m_Buffer != null)
                {
                    if (this == m_Admin.m_CurrentWriter)
                        m_Admin.flushWriter();
                    m_Admin.removeBuffer(m_Buffer);
                }

                internalClose();

                m_Admin.m_Shared.closeRapiData(m_Wrapped);
                m_Wrapped = null;
                m_Admin.removeView(this);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

		// - public interface -----------------------------------------------------------------------

		// - IView ----------------------------------------------------------------------------------

        public override DataType DataType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: get_dataType", m_LogName);

                return DataType.tMultiDimensional;
            }
        }

        public override int Dimension
        {
            get
            {
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: get_Dimension", m_LogName);

                return m_Dimension;
            }
        }

        public override int Cardinality
        {
            get
            {
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: get_Cardinality", m_LogName);

                try
                {
                    m_Admin.prepareForRead();
                    // m_Card is -1 while unknown, so the host is asked once and the result is
                    // cached until onChanged resets it; a failed fetch returns -1.
                    if (m_Card == -1)
                        m_ErrorHandler.safeCall(new safeCaller(fetchCardinality), "getCardinality");
                    return m_Card;
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                    return -1;
                }
            }
        }

		// - internal -------------------------------------------------------------------------------

		internal override void dtor()
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: dtor", m_LogName);

            // Lets the data callback deactivate through deactivateIfFinished before references are
            // dropped; the base dtor runs last.
            m_DataCallBack.deactivateIfFinished();
            m_DataCallBack = null;
            m_ElementSpaces = null;
            m_IndexDomains = null;
            m_Tuple = null;
            m_Buffer = null;

            base.dtor();
		}

        /// <summary>
        /// Releases the domain references taken in the constructor, and the internal tuple, after
        /// the base class releases its own.
        /// </summary>
        internal override void internalClose()
		{
			// call the inherited version as well
			base.internalClose();

			// close all my scalar sets
			for (int i=0; i<m_Dimension; ++i)
				m_IndexDomains[i].internalClose();

			if (m_Tuple != null)
				m_Tuple.internalClose();
		}

        // - iterator related -----------------------------------------------------------------------

		public override IIterator createIterator()
		{
			// Default read-ahead of 100 tuples, with no filter.
			return createIter(100, null);
		}

		public override IIterator createIterator(int tuplesAhead)
		{
            if (logger.IsInfoEnabled)
                logger.InfoFormat("{0}: createIterator({1})", m_LogName, tuplesAhead);

            // Zero or negative counts are reported as misuse and return null.
            if (tuplesAhead > 0)
                return createIter(tuplesAhead, null);
            else
				m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "TuplesAhead must be a positive number.");

            return null;
        }

        internal override void onChanged(int dataversion = -1)
        {
            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}: onChanged()", m_LogName);

            base.onChanged(dataversion);
            // The cached cardinality becomes unknown, so the next read asks the host again.
            m_Card = -1;
        }

		// - index related --------------------------------------------------------------------------

		public override bool tupleCompatible(ITuple tup)
		{
			if (tracer.IsDebugEnabled)
				tracer.DebugFormat("{0}: tupleCompatible({1})", m_LogName, ((BaseTuple)tup).toLogString());

			// A tuple is compatible when it has the same width and, position by position, an
			// element space that is not != to this view's; domain membership is left to
			// tupleValid.
			if (tup.Dimension != m_Dimension)
				return false;

			BaseTuple t = (BaseTuple)tup;
			for (int i=0; i<m_Dimension; ++i)
				if (m_ElementSpaces[i] != t.internalGetElement(i).getSet().getElementSpace())
					return false;

			return true;
		}

		public override bool tupleValid(ITuple tup)
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: tupleValid({1})", m_LogName, ((BaseTuple)tup).toLogString());

			BaseTuple t = (BaseTuple)tup;
			try
			{
				for (int i=0; i<m_Dimension; ++i)
					if (!m_IndexDomains[i].inSet(t.internalGetElement(i).ElementNr))
						return false;
				return true;
			}
			catch (InternalException e)
			{
				// Unlike the iterator's version, an InternalException here reaches the error
				// handler before false is returned.
				m_ErrorHandler.handleException(e);
				return false;
			}
		}

		// - ISetData related -----------------------------------------------------------------------

		public override ISetData getIndexDomain(int dimension)
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: getIndexDomain({1})", m_LogName, dimension);

            try
			{
                // Valid dimensions run from 0 to m_Dimension-1; any other value is reported and
                // returns null.
                if (dimension < 0 || dimension >= m_Dimension)
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Not a correct dimension.");
                else
                    return m_IndexDomains[dimension];
            }
            catch (InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
			return null;
		}

		// - ISetData related -----------------------------------------------------------------------

		public override ITuple createTuple()
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: createTuple()", m_LogName);

            return new Tuple(m_Admin.Session, m_Dimension, m_IndexDomains);
		}

        public override void empty()
        {
            if (logger.IsInfoEnabled)
                logger.InfoFormat("{0}: empty()", m_LogName);

            try
            {
                m_Admin.errorIfReadOnly();

                if (m_Buffer != null)
                {
                    // Unsent buffered values are cleared, unregistered from the admin and
                    // destroyed.
                    m_Buffer.clear();
                    m_Admin.removeBuffer(m_Buffer);
                    m_Buffer.dtor();
                }

                // The host call is skipped only when the cached cardinality is 0, so an unknown
                // cardinality of -1 still empties; the session then collects changed data.
                if (m_Card != 0)
                {
                    m_Admin.prepareForSyncWrite();
                    m_ErrorHandler.safeCall(new safeCaller(emptyWrapped), "empty");
                    m_Admin.Session.getChangedData();
                }
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        // - Tuple related --------------------------------------------------------------------------

        internal void setToMyTuple(Bravoza.Tuple arg)
        {
            makeTuple();
            m_Tuple.fromTuple(arg);
        }

		/// <summary>
		/// Shared by setToMyTuple and insertToMyTuple: creates the internal tuple and its read-only
		/// wrapper once.
		/// </summary>
		private void makeTuple()
		{
			if (m_Tuple == null)
			{
				m_Tuple = new Tuple(m_Admin.Session, m_Dimension, m_IndexDomains);
				m_TupleWrapper = new ConstTuple(m_Tuple);
			}
		}

        internal void insertToMyTuple(Bravoza.Tuple arg)
        {
            makeTuple();
            m_Tuple.insertTuple(arg);
        }

		// - Buffer related -------------------------------------------------------------------------

        public override bool flush()
		{
            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}:flush", m_LogName);

            try
            {
                // Returns false when nothing is buffered; otherwise the admin flushes its writer
                // and the method returns true, even after an error has been handled.
                if ((m_Buffer == null) || (m_Buffer.getCard() == 0))
                {
                    // nothing to flush
                    if (logger.IsDebugEnabled)
                        logger.DebugFormat("{0}: Nothing to flush.", m_LogName);
                    return false;
                }
                m_Admin.flushWriter();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
            return true;
		}

        internal rapi4net.RAPI.IData getWrapped()
        {
            return m_Wrapped;
        }


		internal void doFlib(int flushRequest, DateTime? timeout)
		{
			// it is quite likely this view has changed
			m_Admin.Session.setDirty();

			// flushRequest and timeout go unchanged to the buffer.
			m_Buffer.flush(flushRequest, timeout);
		}

        internal override void frontendSetEmpty()
        {
            // Records an empty view locally without asking the host.
            m_Card = 0;
        }

        public override string ToString()
        {
            // Filtered views print as name'(filter description), and unfiltered views use the log
            // name.
            if (m_Filter != null)
            {
                StringBuilder s = new StringBuilder();

                s.Append(m_Admin.m_Name);
                s.Append("'(");
                m_Filter.appendFilterDescription(s);
                s.Append(")");
                return s.ToString();
            }
            else
                return m_LogName;
        }

        /// <summary>
        /// When createRapiFilter returns dimension 0, the admin's scalar iterator is returned
        /// instead. Otherwise the subclass builds the iterator, a callback bound to its shared data
        /// is activated, and the host iterator is opened. The host may shrink the block size it was
        /// given, but must not enlarge it.
        /// </summary>
        internal IIterator createIter(int tuplesAhead, Filter filter)
		{
			rapi4net.RAPI.Filter rapifilter = null;
		    int dimension;
			// Two blocks are used when one host block covers all the requested tuples.
			int nBlocks = 2;
			MultiDimIterator it;

			try
			{
				// first we must tell the host to flush all it's changes to us
				m_Admin.Session.flushAll(true, -1);

				if (filter != null)
				{
					rapifilter = new rapi4net.RAPI.Filter();
					dimension = filter.createRapiFilter(m_Admin.m_IndexDomains, rapifilter);
					if (dimension == 0)
					{
						ScalarViewIterator scalarit = m_Admin.createScalarIterator(filter, rapifilter);
						m_Iterators.Add(scalarit);
						return scalarit;
					}
				}
				else
					dimension = m_Dimension;
			}
			catch (InternalException e)
			{
				m_ErrorHandler.handleException(e);
				return null;
			}

	        it = newIter(filter, dimension);

			// create the wrapped iterator
			rapi4net.RAPI.IIterator     rit = null;
			MultiDimIteratorCallBack    cb = new MultiDimIteratorCallBack(it.getIteratorData());

			try
			{
				m_Admin.Session.getCore().activate(cb);
				int blocksize = tuplesAhead;            // tells the host how many tuples this iterator would ideally like to have in one block
				int dataversion = 0;                    // filled in by the host

				if (rapifilter != null)
					m_ErrorHandler.safeCall(delegate(ref Status status)
					{
						rit = m_Wrapped.openFilteredIterator(cb, rapifilter, ref blocksize, ref dataversion, ref status);
					}, "openFilteredIterator");
				else
					m_ErrorHandler.safeCall(delegate(ref Status status)
					{
						rit = m_Wrapped.openIterator(cb, ref blocksize, ref dataversion, ref status);
					}, "openIterator");

                // Check the blocksize returned by the host
				if (blocksize > tuplesAhead)
					m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Host returned an unexpected blocksize: " + blocksize + ". Expected something smaller or equal " + tuplesAhead + ".");

                // When the host uses smaller blocks, request enough of them in advance
                // to cover the requested amount of tuples.
				int requestsAhead = 1;
				if (blocksize < tuplesAhead)
				{
					// Example: 100 tuples ahead with a host blocksize of 30 gives 99 / 30 + 1 = 4
					// requests and 5 blocks; with a blocksize of 100 the defaults of 1 request and
					// 2 blocks stay.
					requestsAhead = (tuplesAhead - 1) / blocksize + 1; // i.e. ceiling(tupleAhead / blocksize)
					// one spare block on top of the blocks requested in advance
					nBlocks = 1 + requestsAhead;
				}

                it.init(rit, cb, nBlocks, requestsAhead, dataversion);

                m_Iterators.Add(it);
                return it;
            }
			catch (InternalException e)
			{
                // On failure the callback is deactivated and any opened host iterator is closed
                // before the error is handled; the iterator is not registered.
                cb.deactivate();
				if (rit != null)
					rit.close();
				m_ErrorHandler.handleException(e);
                return null;
			}

		}

		/// <summary>
		/// Prepares a bulk write of amountOfValues values. It checks write access, flibs all
		/// iterators once if any index domain had inserts or deletes, reserves send space and calls
		/// prepareForSetValues with this view.
		/// </summary>
		protected SetValuesInfo setValuesPrepare(int amountOfValues)
		{
			m_Admin.errorIfReadOnly();

			// If elements were inserted into or deleted from one of the index domains,
			// flib all iterators first
			for (int i = 0; i < m_Dimension; ++i)
				if (m_ElementSpaces[i].hasInsert() || m_ElementSpaces[i].hasDelete())
				{
					m_Admin.Session.flibAll();
					break;
				}

			// prepare the setValues
			SetValuesInfo sv = new SetValuesInfo();

            // 4 bytes per tuple item plus the size of the value
            int msgtuplesize = m_Dimension * 4 + valueSize();
			int maxtupleitem = m_Admin.Session.getConfig().MaxTransmitSize;
			// Reserves the whole write or MaxTransmitSize, whichever is smaller. Example:
			// dimension 3 and valueSize 8 give 20 bytes per tuple, so 1000 values need 20000
			// bytes, capped at MaxTransmitSize.
			sv.m_ReservedBuffer = msgtuplesize * amountOfValues < maxtupleitem ? msgtuplesize * amountOfValues : maxtupleitem;

			// reserveBuffer is called a second time when the first call returns false.
			if (!m_Admin.Session.reserveBuffer(sv.m_ReservedBuffer))
				m_Admin.Session.reserveBuffer(sv.m_ReservedBuffer);

			m_Admin.prepareForSetValues(this);

            // Tuples per transmitted block; for example, a MaxTransmitSize of 10000 with 20-byte
            // tuples gives 500.
            sv.m_Blocksize = m_Admin.Session.getConfig().MaxTransmitSize / msgtuplesize;
			sv.m_RequestNr = m_Admin.Session.getCurrentRequestNr();

			return sv;
		}

        private void fetchCardinality(ref Status status)
        {
            m_Card = m_Wrapped.getCardinality(ref status);
        }

        private void emptyWrapped(ref Status status)
        {
            m_Wrapped.empty(ref status);
        }

        /// <summary>
        /// Results of setValuesPrepare: tuples per block, the session request number at preparation
        /// time and the bytes reserved.
        /// </summary>
        protected class SetValuesInfo
        {
            internal int m_Blocksize;
            internal int m_RequestNr;
            internal int m_ReservedBuffer;
        }

	}
}
