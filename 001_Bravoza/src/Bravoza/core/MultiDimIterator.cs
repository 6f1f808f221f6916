/*
 * Walks the tuples and values of a multidimensional view by pulling blocks of data from a wrapped
 * RAPI iterator. The owning view creates the iterator and then calls init to attach the wrapped
 * iterator, its callback and the block counts. Blocks arrive through the shared
 * MultiDimIteratorData, and next and lowerBound take them from it. A current block plus a position
 * within it form the cursor, and the tuple accessors decode that position from the block's flat
 * index array. next and onPosition check a status field that becomes out of date when the data
 * version moves past the starting one, and at end when an empty block arrives.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
    /// <summary>
    /// This class implements Bravoza.IMultiDimViewIterator using RAPI.
    /// </summary>
    internal abstract class MultiDimIterator : BaseViewIterator
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Separate logger under a "trace." prefix for per-call tracing, so it can be switched on
        /// apart from the ordinary logger.
        /// </summary>
        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.ToString());

        // iterator status.

		/// <summary>
		/// enum <c>IteratorStatus</c> identifies an iterator's status.
		/// The enum values are 0, 1, 2 and so on.
		/// </summary>
		internal enum IteratorStatus
        {
            /// <summary>
            /// First enum value and so the default, which means a new iterator starts as Running;
            /// setRunning returns it here.
            /// </summary>
            Running,
            /// <summary>
            /// Set by setOutOfDate; next and onPosition then report an error, while lowerBound
            /// starts over through internalReset.
            /// </summary>
            OutofDate,
			/// <summary>
			/// Set when an empty block arrives; the last real block stays current so lowerBound can
			/// step back from it.
			/// </summary>
			AtEnd
        }

		// data members

        protected rapi4net.RAPI.IIterator m_Wrapped;                  // wrapped rapi iterator

        /// <summary>
        /// Starts at -1 while no block is held; next sets it to 0 on each new block, and lowerBound
        /// stores block search results here.
        /// </summary>
        internal int m_CurrentPosition = -1;              // position within the current block

        protected MultiDimIteratorCallBack m_CallBack;       // the call back for the host iterator
        internal MultiDimIteratorData m_ErrorHandler;      // the error handler for the host responses

        internal IteratorStatus m_ItStat;                  // current iterator status
        
		/// <summary>
		/// Number of positions the filter leaves free; this is the length of m_IndexDomains and the
		/// width of each tuple read from a block.
		/// </summary>
		protected int m_Dimension;

        protected BaseSet[] m_IndexDomains;

        /// <summary>
        /// Baseline for setOutOfDate; the host can rewrite it through the ref argument of reset.
        /// </summary>
        protected int m_DataVersion;                    // keeps track of the data version when we started

        protected DataBlockBase m_CurrentBlock;            // the current block we're working on.

        protected MultiDimView m_Parent;			        // the parent for this view.

        /// <summary>
        /// Created on first need by the Tuple getter, the indexer or setToMyTuple; callers receive
        /// it only through m_TupleWrapper.
        /// </summary>
        protected Tuple m_Tuple;						// buffer for keeping the tuple on which the operation works
        protected ConstTuple m_TupleWrapper;

		/// <summary>
		/// Private copy of the filter, or null when the first constructor serves an unfiltered
		/// parent.
		/// </summary>
		protected Filter m_Filter;

        /// <summary>
        /// Text of the current value, which ToString appends after the tuple.
        /// </summary>
        internal abstract string valueToString();

        /// <summary>
        /// Iterates the parent's full index space: it shares the parent's domain array and raises
        /// each domain's reference count, balanced by the internalClose calls in close and
        /// parentClosed.
        /// </summary>
        internal MultiDimIterator(MultiDimView parent)
        {
            if (parent.m_Filter != null)
                m_Filter = new Filter(parent.m_Filter);

            m_IndexDomains = parent.m_IndexDomains;

            foreach (BaseSet curdomain in m_IndexDomains)
                curdomain.increaseRefCnt();

			m_Dimension = parent.m_Dimension;
            m_Parent = parent;

            m_ErrorHandler = new MultiDimIteratorData(parent.m_Admin.Session, parent.m_LogName);
        }

		/// <summary>
		/// Each position the filter does not fix takes the filter's domain, or the parent's domain
		/// at that position when the filter gives none, and fills the next free slot. Example: a
		/// 3-position filter with position 1 fixed fills slot 0 from position 0 and slot 1 from
		/// position 2, so dimension must be 2 for the slots to fit.
		/// </summary>
		public MultiDimIterator(MultiDimView parent, Filter filter, int dimension)
		{
            // make a local copy of the filter
            m_Filter = new Filter(filter);
			m_Dimension = dimension;
            m_Parent = parent;

            // collect the data sets
            m_IndexDomains = new BaseSet[m_Dimension];
            int j=0;
            for (int i=0; i<filter.Dimension; ++i)
            {
                if (!filter.isFixed(i))
                {
                    if (filter.getDomain(i) != null)
                        m_IndexDomains[j] = (BaseSet)filter.getDomain(i);
                    else
                        m_IndexDomains[j] = parent.m_IndexDomains[i];

                    m_IndexDomains[j++].increaseRefCnt();
                }
            }

            m_ErrorHandler = new MultiDimIteratorData(parent.m_Admin.Session, parent.m_LogName);
        }

        /// <summary>
        /// Deactivates the callback, terminates the error handler and drops all references; members
        /// that read m_Parent or m_ErrorHandler cannot run afterwards.
        /// </summary>
        internal override void dtor()
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: dtor", m_Parent.m_LogName);

            if (m_CallBack != null)
                m_CallBack.deactivate();

            m_ErrorHandler.terminate();
            m_Wrapped = null;
            m_CallBack = null;
            m_ErrorHandler = null;
            m_CurrentBlock = null;
            m_Parent = null;
            m_Tuple = null;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(m_Parent.m_Admin.Name);

            if (m_Filter != null)
                s.Append("'");

            if (m_CurrentBlock == null)
            {
                s.Append("(before first)");
                return s.ToString();
            }

            if (m_ItStat == IteratorStatus.OutofDate)
            {
                s.Append("(out of date)");
                return s.ToString();
            }

            if (m_ItStat == IteratorStatus.AtEnd)
            {
                s.Append("(at end)");
                return s.ToString();
            }

            // Reading Tuple refreshes m_Tuple from the current block position.
            ITuple t = this.Tuple;

            if (m_Filter == null)
            {
                s.Append(t.ToString());
                s.Append(": ");
                s.Append(valueToString());
                return s.ToString();
            }
            else
            {
                s.Append("(");
                int j=0;
                for (int i=0; i<m_Filter.Dimension; ++i)
                {
                    if (i > 0)
                        s.Append(",");
                    if (m_Filter.isFixed(i))
                    {
                        s.Append("@");
                        s.Append(m_Filter.getElement(i).ToString());
                    }
                    else
                        s.Append(t[j++].ToString());
                }
                s.Append("): ");
                s.Append(valueToString());
                return s.ToString();
            }
        }

        /// <summary>
        /// Must run after construction and before next or lowerBound, since those use m_Wrapped and
        /// the block counts given to the error handler here; dataversion becomes the baseline for
        /// setOutOfDate.
        /// </summary>
        internal void init(rapi4net.RAPI.IIterator it, MultiDimIteratorCallBack cb, int nBlocks, int nBlocksAhead, int dataversion)
        {
            m_Wrapped = it;
            m_CallBack = cb;
            m_ErrorHandler.init(nBlocks, nBlocksAhead, m_Dimension);
            m_DataVersion = dataversion;
        }

        /// <summary>
        /// Releases the tuple, filter and domain references when the parent closes. Unlike close,
        /// it neither closes the wrapped iterator nor removes itself from the parent.
        /// </summary>
        internal override void parentClosed()
        {
            if (m_Tuple != null)
                m_Tuple.internalClose();

            if (m_Filter != null)
                m_Filter.close();
            for (int j=0; j<m_Dimension; ++j)
                m_IndexDomains[j].internalClose();
        }

        /// <summary>
        /// A negative version always marks the iterator out of date; a non-negative one does so
        /// only when it is newer than the starting version. Example: with m_DataVersion 5, versions
        /// 3 and 5 leave the status alone, while 6 or -1 mark it out of date.
        /// </summary>
        internal override void setOutOfDate(int dataversion)
        {
            if ((dataversion < 0) || (dataversion > m_DataVersion))
                m_ItStat = IteratorStatus.OutofDate;
        }

        /// <summary>
        /// Logs only when the status actually changes.
        /// </summary>
        internal void setRunning()
        {
            if (m_ItStat != IteratorStatus.Running)
            {
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: setRunning()", m_Parent.m_LogName);
                m_ItStat = IteratorStatus.Running;
            }
        }

        /// <summary>
        /// Closes the host iterator first, then releases the tuple, filter and domain references,
        /// and finally leaves the parent's iterator list. An InternalException at any step skips
        /// the remaining steps and goes to the error handler.
        /// </summary>
        public override void close()
        {
            if (logger.IsInfoEnabled)
                logger.InfoFormat("{0}: close", m_Parent.m_LogName);

            try
            {
                m_Wrapped.close();
                    
                if (m_Tuple != null)
                    m_Tuple.internalClose();

                if (m_Filter != null)
                    m_Filter.close();
                for (int j=0; j<m_Dimension; ++j)
                    m_IndexDomains[j].internalClose();
                m_Parent.removeIterator(this);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

		public override ITuple createTuple()
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: createTuple()", m_Parent.m_LogName);

            // Each call returns a new tuple over this iterator's domains, so its width is the
            // number of free positions.
            return new Tuple(m_Parent.m_Admin.Session, m_Dimension, m_IndexDomains);
		}

		/// <summary>
		/// Returns false when any element lies outside its matching domain; an InternalException
		/// also yields false, without reaching the error handler.
		/// </summary>
		public override bool tupleValid(ITuple tup)
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: tupleValid()", m_Parent.m_LogName);

			BaseTuple t = (BaseTuple)tup;
			try
			{
				for (int i=0; i<m_Dimension; ++i)
					if (!m_IndexDomains[i].inSet(t.internalGetElement(i).ElementNr))
						return false;
				return true;
			}
			catch (InternalException)
			{
				return false;
			}
		}

        /// <summary>
        /// PrepareBlocks gives the number of block requests to send, and each request is tagged
        /// with the error handler's current request cycle number.
        /// </summary>
        internal void requestBlocks(bool onOld)
        {
            for (int i = m_ErrorHandler.PrepareBlocks(onOld); i > 0; i--)
            {
                if (logger.IsDebugEnabled)
                    logger.DebugFormat("{0}: wrapped.requestNextBlock(reeqNr{1})", m_Parent.m_LogName, m_ErrorHandler.m_RequestCycleNr);
                m_Wrapped.requestNextBlock(m_ErrorHandler.m_RequestCycleNr);
            }
        }

        // - IIterator<Data> ------------------------------------------------------------------------

        public override int Dimension
        {
            get { return m_Dimension; }
        }

        private void internalReset()
        {
            // Dropping the block and the position makes the next call to next fetch new data
            // instead of continuing in the old block.
            m_CurrentBlock = null;
            m_CurrentPosition = -1;

            // Readies the admin for reading and clears any out-of-date or at-end status before the
            // host reset.
            m_Parent.m_Admin.prepareForRead();
            setRunning();
			// The new cycle number goes to the host reset, which also writes the current data
			// version into m_DataVersion for later setOutOfDate checks.
			int cycleNr = m_ErrorHandler.reset();
			m_ErrorHandler.safeCall(delegate(ref Status status)
			                        	{
			                        	    m_Wrapped.reset(cycleNr, ref m_DataVersion, ref status);
			                        	}, "reset");
        }

        public override void reset()
        {
            if (logger.IsDebugEnabled)
                logger.DebugFormat("{0}: reset()", m_Parent.m_LogName);

            try
            {
				internalReset();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Advances within the current block while positions remain; once the block is used up, or
        /// when none exists yet, it requests blocks and takes the next one from the error handler
        /// with the session timeout. Example: with a 3-tuple block entered at position 0, two calls
        /// move to positions 1 and 2, and the third increments to 3 and fetches. An empty block
        /// sets AtEnd and the method returns false.
        /// </summary>
        public override bool next()
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: next()", m_Parent.m_LogName);

            try
            {
                // error if it's out of date
                if (m_ItStat == IteratorStatus.OutofDate)
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Iterator out of date.");

                // error if it's already at end
                if (m_ItStat == IteratorStatus.AtEnd)
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Iterator already at end.");

                // first test within the current block
                if (m_CurrentBlock != null)
                    if (++m_CurrentPosition < m_CurrentBlock.getSize())        // tuple is still in the current block
                        return true;

                // receive a new block
                requestBlocks(true);

                // set the position at the beginning
				m_CurrentPosition = 0;

                // Position 0 is set before the block is known; if the block turns out empty, the
                // iterator is AtEnd and the position is unused.
                DataBlockBase newblock = m_ErrorHandler.newBlock(m_Parent.m_Admin.Session.Timeout);

                if (newblock.getSize() > 0)
                {
                    m_CurrentBlock = newblock;
                    return true;
                }
				m_ItStat = IteratorStatus.AtEnd;
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
            return false;

        }

        /// <summary>
        /// Copies the caller's tuple into the internal tuple, creating that tuple on first use, and
        /// searches with it.
        /// </summary>
        public bool lowerBound(Bravoza.Tuple tuple)
        {
            try
            {
                setToMyTuple(tuple);
                return lowerBound(m_Tuple);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        /// <summary>
        /// Moves the cursor to where block searches place the given tuple. Cached blocks are
        /// searched first. The code treats -2 as lying before a block and -1 as lying beyond it,
        /// and walks backward or forward through the error handler's cyclic block list to match.
        /// When the cached blocks cannot place the tuple, it starts a new cycle and asks the host
        /// for search blocks from the tuple's index values.
        /// </summary>
        public bool lowerBound(ITuple tuple)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: lowerBound()", m_Parent.m_LogName, tuple);

            try
            {
                // An out-of-date iterator discards its blocks and restarts, while one at end steps
                // back to the previous cached block and resumes running.
                if (m_ItStat == IteratorStatus.OutofDate)
                {
                    // throw all that away and start all over
                    internalReset();
                }
                else
                    if (m_ItStat == IteratorStatus.AtEnd)
                    {
                        m_CurrentBlock = m_ErrorHandler.cyclicPrevBlock();
                        setRunning();
                    }

                // determine the index values in the tuple
                BaseTuple      t = (BaseTuple) tuple;
                // Element numbers of the tuple, used as the key for block searches and for the
                // host request.
                int[]          indexVals = new int[m_Dimension];
                for (int i=0; i<m_Dimension; ++i)
                    indexVals[i] = t.internalGetElement(i).ElementNr;

                // first test within the current block
                if (m_CurrentBlock != null)
                {
                    m_CurrentPosition = m_CurrentBlock.search(indexVals);
                    if (m_CurrentPosition >= 0)
                        return true;
                    // The target lies before this block: step back until a block holds it, or
                    // until a block reports it beyond its end, in which case the first tuple of
                    // the following block is the answer.
                    if (m_CurrentPosition == -2)
                    {
                        while ((m_CurrentBlock = m_ErrorHandler.cyclicPrevBlock()) != null)
                        {
                            m_CurrentPosition = m_CurrentBlock.search(indexVals);
                            if (m_CurrentPosition >= 0)
                                return true;
                            if (m_CurrentPosition == -1)
                            {
                                m_CurrentBlock = m_ErrorHandler.cyclicNextBlock();
                                m_CurrentPosition = 0;
                                return true;
                            }
                        }
                    }
                    else
                        while ((m_CurrentBlock = m_ErrorHandler.cyclicNextBlock()) != null)
                        {
                            // During the forward walk, an empty next block ends the data: the
                            // cursor returns to the last real block and the iterator is AtEnd.
                            if (m_CurrentBlock.getSize() == 0)
                            {
                                m_CurrentBlock = m_ErrorHandler.cyclicPrevBlock();
                                m_ItStat = IteratorStatus.AtEnd;
                                return false;
                            }
                            m_CurrentPosition = m_CurrentBlock.search(indexVals);
                            if (m_CurrentPosition >= 0)
                            {
                                // After moving forward, more blocks are requested with onOld
                                // false.
                                requestBlocks(false);
                                return true;
                            }
                            if (m_CurrentPosition == -2)
                            {
                                // The target lies before this block but was not found in earlier
                                // ones, so this block's first tuple is the answer.
                                m_CurrentPosition = 0;
                                requestBlocks(false);
                                return true;
                            }
                        }
                }

            	// No cached block could place the tuple, so a new cycle starts and the host is
            	// asked for nBlocks blocks beginning at the index values.
            	int cycleNr = m_ErrorHandler.reset();
				int nBlocks = m_ErrorHandler.PrepareBlocks(true);

				m_Wrapped.requestSearchBlocks(cycleNr, nBlocks, indexVals);

                DataBlockBase newblock = m_ErrorHandler.newBlock(m_Parent.m_Admin.Session.Timeout);

                // A null block leaves the status unchanged and returns false; an empty block marks
                // AtEnd.
                if (newblock != null)
                    if (newblock.getSize() > 0)
                    {
                        m_CurrentBlock = newblock;
						m_CurrentPosition = 0;
                        return true;
                    }
					else
						m_ItStat = IteratorStatus.AtEnd;
			}
			catch (InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
			return false;
        }

        internal MultiDimIteratorData getIteratorData()
        {
            return m_ErrorHandler;
        }

		/// <summary>
		/// Copies the current element numbers into the caller's tuple, which must be a BaseTuple
		/// with at least m_Dimension elements.
		/// </summary>
		public override void getTuple(ITuple tuple)
		{
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: getTuple", m_Parent.m_LogName);

			try
			{
                onPosition();
                BaseTuple      t = (BaseTuple) tuple;
                // getTuplePos gives the offset of the current tuple in the block's flat m_Tuples
                // array, and the next m_Dimension entries are its element numbers; for example,
                // offset 6 with dimension 2 reads entries 6 and 7.
                int tpos = m_CurrentBlock.getTuplePos(m_CurrentPosition);
                for (int i=0; i<m_Dimension; ++i)
                    t.internalGetElement(i).ElementNr = m_CurrentBlock.m_Tuples[tpos + i];
            }
			catch (InternalException e)
			{
				m_ErrorHandler.handleException(e);
			}
		}

        /// <summary>
        /// Guards tuple reads: a missing block means next or lowerBound has not placed the cursor,
        /// and an out-of-date iterator may hold stale blocks.
        /// </summary>
        internal void onPosition()
        {
            if (m_CurrentBlock == null)
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Not currently on a position.");
            if (m_ItStat == IteratorStatus.OutofDate)
                m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Iterator out of date.");
        }

		/// <summary>
		/// Creates the internal tuple and its read-only wrapper once, then copies the argument into
		/// the tuple.
		/// </summary>
		private void setToMyTuple(Bravoza.Tuple arg)
		{
			if (m_Tuple == null)
			{
				m_Tuple = new Tuple(m_Parent.m_Admin.Session, m_Dimension, m_IndexDomains);
				m_TupleWrapper = new ConstTuple(m_Tuple);
			}
			m_Tuple.fromTuple(arg);
		}

		// - IIterator<ITuple> ----------------------------------------------------------------------

		public override ITuple Tuple
		{
			// Returns the same wrapper object on every call, after rewriting the internal tuple
			// from the current position.
			get
			{
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: get_Tuple", m_Parent.m_LogName);

                try
				{
					onPosition();
                    if (m_Tuple == null)
                    {
                        m_Tuple = new Tuple(m_Parent.m_Admin.Session, m_Dimension, m_IndexDomains);
                        m_TupleWrapper = new ConstTuple(m_Tuple);
                    }

	                int tpos = m_CurrentBlock.getTuplePos(m_CurrentPosition);
	                for (int i=0; i<m_Dimension; ++i)
						m_Tuple.internalGetElement(i).ElementNr = m_CurrentBlock.m_Tuples[tpos + i];
                    return m_TupleWrapper;
				}
				catch (InternalException e)
				{
					m_ErrorHandler.handleException(e);
					return null;
				}
			}
		}

		// - IIterator<IElement> --------------------------------------------------------------------

		public override IElement this[int key]
		{
			get
			{
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: [{1} ]", m_Parent.m_LogName, key);

				try
				{
					onPosition();
					// the internal tuple is handed out through its read-only wrapper
					if (m_Tuple == null)
					{
						m_Tuple = new Tuple(m_Parent.m_Admin.Session, m_Dimension, m_IndexDomains);
						m_TupleWrapper = new ConstTuple(m_Tuple);
					}

					int tpos = m_CurrentBlock.getTuplePos(m_CurrentPosition);
					// Only element key is refreshed, and the other elements keep their last
					// values; key must lie between 0 and Dimension-1.
					m_Tuple.internalGetElement(key).ElementNr = m_CurrentBlock.m_Tuples[tpos + key];

					return m_TupleWrapper[key];
				}
				catch (InternalException e)
				{
					m_ErrorHandler.handleException(e);
					return null;
				}
			}
		}

		// - IViewIterator<double> ------------------------------------------------------------------
        public override double Double
        {
            // Passes the parent's value type to eGetDouble and returns 0 if that call returns;
            // Int, Element and String follow the same pattern.
            get
            {
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: asDouble", m_Parent.m_LogName);

                m_ErrorHandler.eGetDouble(m_Parent.valuetype());
                return 0;
            }
        }

        public override int Int
        {
            get
            {
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: asInt", m_Parent.m_LogName);

                m_ErrorHandler.eGetInt(m_Parent.valuetype());
                return 0;
            }
        }

		public override IElement Element
		{
			get
			{
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: asElement-element", m_Parent.m_LogName);

                m_ErrorHandler.eGetElement(m_Parent.valuetype());
                return null;
			}
		}

		public override string String
		{
			get
			{
                if (tracer.IsDebugEnabled)
                    tracer.DebugFormat("{0}: asString", m_Parent.m_LogName);

                m_ErrorHandler.eGetString(m_Parent.valuetype());
                return null;
			}
		}
	}
}
