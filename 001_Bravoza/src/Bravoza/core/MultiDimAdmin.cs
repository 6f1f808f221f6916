namespace Bravoza.core
{

    using RAPI = rapi4net.RAPI;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using armi4net;
    /// <summary>
    /// Concrete class to serve as administration object for
    /// multi-dimensional data of any type.
    /// </summary>
    internal class MultiDimAdmin : BaseData, IMultiDimData
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The main view with the data type of this multi-dimensional representation.
        /// </summary>
        internal MultiDimView m_Main;
        /// <summary>
        /// Set of e views currently active over this data.
        /// </summary>
        internal HashSet<BaseView> m_Views = new HashSet<BaseView>();
        /// <summary>
        /// Index domain sets.
        /// </summary>
        internal BaseSet[] m_IndexDomains;
        /// <summary>
        /// The value type of the data.
        /// </summary>
        Bravoza.ValueType m_ValueType;
        /// <summary>
        /// Currently active writer over this data object.
        /// </summary>
        internal MultiDimView m_CurrentWriter = null;
        /// <summary>
        /// Currently active flusher, a write view that can flush
        /// asynchronously.
        /// </summary>
        internal DataCallBack m_CurrentFlusher = null;
        /// <summary>
        /// Set of buffers currently registered with this data object.
        /// </summary>
        private HashSet<BufferBase> m_BufferStore = new HashSet<BufferBase>();
        /// <summary>
        /// Object to save shared data.
        /// </summary>
        internal SharedMultiDim m_Shared;
        /// <summary>
        /// Dimension of the data.
        /// </summary>
        internal int m_Dimension;
        /// <summary>
        /// One element space per dimension, filled in init from the back-end's root sets; the index
        /// domain at the same position belongs to the same dimension.
        /// </summary>
        private ElementSpace[] m_ElementSpaces;

        public MultiDimAdmin(RAPI.IData wrapped, Session session, string name, Bravoza.ValueType vt) :
            base(wrapped, session, name)
        {
            m_Shared = new SharedMultiDim(this, m_Name);
            // The shared object also serves as the error handler, so errors from asynchronous
            // callbacks and direct calls end up in one place.
            m_ErrorHandler = m_Shared;
            m_ValueType = vt;
        }
        /// <summary>
        /// Initial phase of two-phase construction.
        /// </summary>
        internal override void init()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: init", m_Name);
            }
            // The callback is activated before initData so the back-end can reach it from the
            // start; on failure it is deactivated again in the catch block.
            DataCallBack callback = new DataCallBack(m_Shared);
            m_Session.getCore().activate(callback);
            RAPI.DataInfo info = null;
            try
            {
                m_Session.m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
                {
                    info = m_Wrapped.initData(callback, ref status);
                },
                "initData");
                m_Dimension = info.Dimension;
                m_ElementSpaces = new ElementSpace[m_Dimension];
                m_IndexDomains = new BaseSet[m_Dimension];
                for (int i = 0; i < m_Dimension; i++)
                {
                    // info.RootSets and info.DomainSets must hold at least m_Dimension entries; a
                    // dimension of 0 leaves both arrays empty and the data is scalar.
                    m_ElementSpaces[i] = m_Session.getCreateElementSpace(info.RootSets[i]);
                    m_IndexDomains[i] = m_Session.internalGetSet(info.DomainSets[i]);
                }
                m_ReadOnly = info.ReadOnly;
                switch (m_ValueType)
                {
                    case Bravoza.ValueType.vtDouble:
                        m_Main = new DoubleDataView(m_Wrapped, this, null,
                                callback, this.m_Dimension);
                        break;
                    case Bravoza.ValueType.vtInteger:
                        m_Main = new IntDataView(m_Wrapped, this, null,
                                callback, this.m_Dimension);
                        break;
                    case Bravoza.ValueType.vtElement:
                        // For element values the range set is opened only to pick integer or
                        // string storage and is closed again once the main view has been built.
                        BaseSet range = initRange();
                        if (range.getElementSpace().isInteger())
                        {
                            m_Main = new IntElementDataView(m_Wrapped, this, null,
                                    callback, this.m_Dimension, range);
                        }
                        else
                        {
                            m_Main = new StringElementDataView(m_Wrapped, this, null,
                                    callback, this.m_Dimension, range);
                        }
                        range.internalClose();
                        break;
                    case Bravoza.ValueType.vtString:
                        m_Main = new StringDataView(m_Wrapped, this, null,
                                callback, this.m_Dimension);
                        break;
                }
                // The main view gets references to the same arrays, not copies, so both objects
                // always see the same domains.
                m_Main.m_Dimension = m_Dimension;
                m_Main.m_IndexDomains = m_IndexDomains;
                m_Main.m_ElementSpaces = m_ElementSpaces;
            }
            catch (InternalException ie)
            {
                // Cleanup runs in reverse order of setup: callback first, then the client side of
                // the object, then the exception goes on to the caller.
                callback.deactivate();
                internalClose();
                throw ie;
            }
        }
        /// <summary>
        /// Method to retrieve range and then initialize a corresponding set.
        /// </summary>
        /// <returns>The range set.</returns>
        private BaseSet initRange()
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: wrapped.getRange()", m_Name);
            }
            string rangename = null;
            m_Session.m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
            {
                rangename = m_Wrapped.getRange(ref status);
            },
            "getRange");
            return m_Session.internalGetSet(rangename);
        }
        /// <summary>
        /// Destructor that gets rid of the object in Corba.
        /// </summary>
        internal override void dtor()
        {
            // Views are destroyed before the main view and before the base object, since they
            // depend on it.
            foreach (BaseView view in m_Views)
            {
                view.dtor();
            }
            if (m_Main != null)
            {
                m_Main.dtor();
            }
            base.dtor();
        }
        /// <summary>
        /// Close function called after backend object has been destroyed.
        /// Releases client-side resources.
        /// </summary>
        internal override void internalClose()
        {
            // Buffered writes are flushed before anything is closed, otherwise they would be lost.
            flushWriter();
            if (m_BufferStore.Count > 0)
            {
                // The session only knows of this object while buffers are registered, which is why
                // deregistration depends on the buffer count.
                m_Session.stopBuffering(this);
            }
            foreach (BaseView view in m_Views)
            {
                view.internalClose();
            }
            if (m_Main != null)
            {
                m_Main.internalClose();
            }
            // The back-end handle is released and set to null last, after views and main view are
            // closed, then the session forgets this object.
            m_Shared.closeRapiData(m_Wrapped);
            m_Wrapped = null;
            m_Session.closeData(this);
        }
        /// <summary>
        /// Flushes the current writer.
        /// </summary>
        internal void flushWriter()
        {
            // Nothing to do without a writer or with an empty buffer, which keeps this cheap to
            // call before every read.
            if (m_CurrentWriter == null || m_CurrentWriter.m_Buffer.getCard() == 0)
            {
                return;
            }
            for (int i = 0; i < m_Dimension; i++)
            {
                // If any dimension has pending element inserts, the values cannot go out on their
                // own because their element numbers still have to be settled; the session-wide
                // flush (flibAll) handles elements and values together.
                if (m_ElementSpaces[i].hasInsert())
                {
                    m_Session.flibAll();
                    return; // No need to call since we call flibAll
                }
            }
            // One flush at a time: an earlier asynchronous flush must finish before a new one
            // starts, and views are told of the change before the data is sent.
            waitforFlusherToFinish();
            onChanged(-1);
            try
            {
                m_CurrentWriter.doFlib(m_Session.getCurrentRequestNr(), null);
            }
            catch (Session.FlushException)
            {
                // A flush failure is passed to the session's error handling instead of reaching
                // the caller as an exception.
                m_Session.handleFlushErrors();
                return;
            }
        }
        /// <summary>
        /// Procedure to wait for an asynchronous flush to finish, before doing
        /// something else that requires the full attention of the server.
        /// </summary>
        internal void waitforFlusherToFinish()
        {
            if (m_CurrentFlusher != null)
            {
                // Blocks until the asynchronous flush reports back or the session timeout passes;
                // the flusher is then cleared either way.
                m_Shared.waitForData(m_Session.Timeout, "flusher to finish flushing");
                m_CurrentFlusher = null;
            }
        }
        /// <summary>
        /// Tell the shared object a timer has timed out.
        /// </summary>
        internal override void onFlushesTimeOut()
        {
            m_Shared.handleTimeOut();
        }
        /// <summary>
        /// Creates a new filter instance, which can be used to open
        /// a multi-dimensional view.
        /// </summary>
        /// <returns>The filter instance.</returns>
        public IFilter createFilter()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: createFilter", m_Name);
            }
            return new Filter(this.m_IndexDomains);
        }
        /// <summary>
        /// Changes the current flusher.
        /// </summary>
        /// <param name="view">View which becomes the current flusher.</param>
        internal void setCurrentFlusher(MultiDimView view)
        {
            // Storing the view's callback lets later reads and writes wait until this asynchronous
            // flush has finished.
            m_CurrentFlusher = view.m_DataCallBack;
            m_Shared.addFlush();
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: Changed Currentflusher", m_Name);
            }
        }
        /// <summary>
        /// Prepares the specified view for writing.
        /// </summary>
        /// <param name="writer">Specified view.</param>
        internal void prepareForWrite(MultiDimView writer)
        {
            // Writes from two views must not mix in one buffer, so switching writers flushes the
            // old writer's buffer first; the same writer keeps buffering.
            if (writer != m_CurrentWriter)
            {
                flushWriter();
                m_CurrentWriter = writer;
            }
        }
        /// <summary>
        /// Makes sure the data is ready to be read.
        /// </summary>
        internal void prepareForRead()
        {
            // A read must see both this client's buffered writes and any flush still running on
            // the server.
            flushWriter();
            waitforFlusherToFinish();
        }
        /// <summary>
        /// Calls handle time out.
        /// </summary>
        internal void handleTimeOut()
        {
            m_Shared.handleTimeOut();
            if (m_CurrentFlusher != null)
            {
                // The current flusher is told of the timeout and dropped, so nothing waits on it
                // again.
                m_CurrentFlusher.onTimeOut();
                m_CurrentFlusher = null;
            }
        }
        /// <summary>
        /// Ensures exclusivity of access to the currently flushed data.
        /// </summary>
        internal void flushDomainWriter(FullDomainWriter writer)
        {
            // Errors from earlier asynchronous work are reported before a new flush begins.
            if (m_Shared.hasError())
            {
                m_Shared.handleMessages();
            }
            try
            {
                m_Session.increaseActiveFlushCount(null);
            }
            catch (Session.FlushException)
            {
                m_Session.handleFlushErrors();
            }
            // The flush is counted in the shared object before it starts, so the wait for it knows
            // it is pending.
            m_Shared.addFlush();
            writer.flush();
        }
        /// <summary>
        /// Adds a view to the set of active views over this MultiDimAdmin.
        /// </summary>
        /// <param name="view">The view to add.</param>
        internal void addView(BaseView view)
        {
            m_Views.Add(view);
        }
        /// <summary>
        /// Removes a view from view collection and destroy it.
        /// </summary>
        /// <param name="view">View to remove.</param>
        internal void removeView(BaseView view)
        {
            m_Views.Remove(view);
            // A removed view must not stay the current writer, or a later flushWriter would use a
            // destroyed view.
            if (view == m_CurrentWriter)
            {
                m_CurrentWriter = null;
            }
            view.dtor();
        }
        /// <summary>
        /// Removes the buffer from set.
        /// </summary>
        /// <param name="buf">Buffer to remove.</param>
        internal void removeBuffer(BufferBase buf)
        {
            m_BufferStore.Remove(buf);
        }
        /// <summary>
        /// Remove buffers.
        /// </summary>
        internal void removeBuffers()
        {
            foreach (BufferBase buf in m_BufferStore)
            {
                buf.dtor();
            }
            // With all buffers gone there is nothing left to flush, so the writer reference is
            // dropped too.
            m_BufferStore.Clear();
            m_CurrentWriter = null;
        }
        /// <summary>
        /// Calls renumber on all the buffers.
        /// </summary>
        /// <param name="m_TemporaryToNewElNrs">Temporary to new numbers.</param>
        internal void renumberBuffers(int[] m_TemporaryToNewElNrs)
        {
            foreach (BufferBase buf in m_BufferStore)
            {
                // After temporary elements get their final numbers, buffered positions must be
                // changed to match, or the flushed values would refer to numbers that no longer
                // exist.
                buf.renumber(m_TemporaryToNewElNrs);
            }
        }
        /// <summary>
        /// Flushes buffers.
        /// </summary>
        /// <param name="flushRequest">Request number.</param>
	internal void flushBuffers(int flushRequest, DateTime? timeout)
        {
            // Unlike flushWriter, this does not check for pending inserts; the caller owns the
            // request number and the timeout.
            if (m_CurrentWriter == null || m_CurrentWriter.m_Buffer.getCard() == 0)
            {
                return;
            }
            onChanged(-1);
            m_CurrentWriter.doFlib(flushRequest, timeout);
        }
        /// <summary>
        /// Prepares the current view over this data object for synchronized writing.
        /// </summary>
        internal void prepareForSyncWrite()
        {
            flushWriter();
            // Clearing the writer after the flush means later writes start afresh as the
            // synchronised writer and register buffering again.
            m_CurrentWriter = null; // Force deregistration of buffering
            waitforFlusherToFinish();
        }
        /// <summary>
        /// Adds a buffer to the data objects store.
        /// </summary>
        /// <param name="buf">Buffer to add.</param>
        internal void registerBuffer(BufferBase buf)
        {
            // The session is told of buffering only on the first buffer, so it holds one
            // registration per data object.
            if (m_BufferStore.Count == 0)
            {
                m_Session.registerBuffering(this);
            }
            m_BufferStore.Add(buf);
        }
        /// <summary>
        /// Creates a view to this multi-dimensional data.
        /// </summary>
        /// <param name="ifilter">
        /// The filter to use to specify the pattern to retrieve.
        /// </param>
        /// <returns>The opened view.</returns>
        public IDataView openView(IFilter ifilter)
        {
            logger.InfoFormat("{0}: openview()", m_Name);
            Filter f = (Filter)ifilter;
            RAPI.Filter rapifilter = new RAPI.Filter();
            DataCallBack cb = null;
            int dimension = 0;
            try
            {
                // Dimension is the number of free dimensions left by the filter; 0 means every
                // index is fixed, so a scalar view is built and no callback is needed.
                dimension = f.createRapiFilter(m_IndexDomains, rapifilter);
                RAPI.IData wrappedView = null;
                BaseView view = null;
                // Create the view data on the server
                if (dimension > 0)
                {
                    cb = new DataCallBack(m_Shared);
                    m_Session.getCore().activate(cb);
                }
                m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
                {
                    wrappedView = m_Wrapped.openDataView(rapifilter, cb, ref status);
                }, 
                "openview");
                if (dimension > 0)
                {
                    switch (m_ValueType)
                    {
                        case Bravoza.ValueType.vtDouble:
                            view = new DoubleDataView(wrappedView, this, f, cb, dimension);
                            break;
                        case Bravoza.ValueType.vtInteger:
                            view = new IntDataView(wrappedView, this, f, cb, dimension);
                            break;
                        case Bravoza.ValueType.vtElement:
                            // The range from the main view is reused, since init closed the range
                            // set it opened.
                            BaseSet range = ((ElementDataView)m_Main).m_Range;
                            if (range.getElementSpace().isInteger())
                            {
                                view = new IntElementDataView(wrappedView, this, f, cb, dimension, range);
                            }
                            else
                            {
                                view = new StringElementDataView(wrappedView, this, f, cb, dimension, range);
                            }
                            break;
                        case Bravoza.ValueType.vtString:
                            view = new StringDataView(wrappedView, this, f, cb, dimension);
                            break;
                    }
                }
                else
                {
                    switch (m_ValueType)
                    {
                        case Bravoza.ValueType.vtDouble:
                            view = new DoubleScalarDataView(wrappedView, this, f);
                            break;
                        case Bravoza.ValueType.vtInteger:
                            view = new IntScalarDataView(wrappedView, this, f);
                            break;
                        case Bravoza.ValueType.vtElement:
                            if (((ElementDataView)m_Main).m_Range.getElementSpace().isInteger())
                            {
                                view = new IntElementScalarDataView(wrappedView, this, f);
                            }
                            else
                            {
                                view = new StringElementScalarDataView(wrappedView, this, f);
                            }
                            break;
                        case Bravoza.ValueType.vtString:
                            view = new StringScalarDataView(wrappedView, this, f);
                            break;
                    }
                    ((BaseScalarDataView)view).initValueAndDefault();
                }
                addView(view);
                return view;
            }
            catch (InternalException ie)
            {
                // cb only exists when dimension > 0, so deactivating it is guarded by the same
                // test.
                if (dimension > 0)
                {
                    cb.deactivate();
                }
                m_ErrorHandler.handleException(ie);
                return null;
            }
        }
        /// <summary>
        /// Creates an iterator over the values specified by the filter.
        /// </summary>
        /// <param name="filter">
        /// Filter object (must be MultiDimAdmin.Filter to work).
        /// </param>
        /// <param name="tuplesAhead">
        /// Number of values in the view. Increasing this number may increase performance.
        /// </param>
        /// <returns>
        /// Specialized implementation of iterator.
        /// </returns>
        public IIterator createIterator(IFilter filter, int tuplesAhead)
        {
            logger.InfoFormat("{0}: createIterator with filter({1})", m_Name, tuplesAhead);
            // Zero or negative look-ahead counts are refused here and return null after the error
            // is raised.
            if (tuplesAhead <= 0)
            {
                m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "TuplesAhead must be a positive number.");
                return null;
            }
            return m_Main.createIter( tuplesAhead, ( Filter )filter );
        }
        /// <summary>
        /// Creates an iterator over the values specified by the filter.
        /// </summary>
        /// <param name="filter">
        /// Filter object (must be MultiDimAdmin.Filter to work).
        /// </param>
        /// <returns>
        /// Specialized implementation of iterator.
        /// </returns>
        public IIterator createIterator(IFilter filter)
        {
            logger.InfoFormat("{0}: createIterator with filter()", m_Name);
            // Without a look-ahead count, 100 tuples are fetched ahead.
            return m_Main.createIter(100, ( Filter )filter);
        }
        /// <summary>
        /// Creates an iterator over the scalar value specified by the filter.
        /// </summary>
        /// <param name="filter">Filter object.</param>
        /// <param name="rapifilter">The corresponding back-end filter.</param>
        /// <returns>
        /// Specialized implementation of iterator.
        /// </returns>
        internal ScalarViewIterator createScalarIterator(Filter filter, RAPI.Filter rapifilter)
        {
            RAPI.IData wrappedView = null;
            // A scalar view gets no callback; null is passed to the back-end.
            DataCallBack cb = null;
            m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
            {
                wrappedView = m_Wrapped.openDataView( rapifilter, cb, ref status );
            },
            "openview");
            BaseScalarDataView dataView;
            switch (m_ValueType)
            {
                case Bravoza.ValueType.vtDouble:
                    dataView = new DoubleScalarDataView(wrappedView, this, filter);
                    break;
                case Bravoza.ValueType.vtInteger:
                    dataView = new IntScalarDataView(wrappedView, this, filter);
                    break;
                case Bravoza.ValueType.vtElement:
                    if (((ElementDataView)m_Main).m_Range.getElementSpace().isInteger())
                    {
                        dataView = new IntElementScalarDataView(wrappedView, this, filter);
                    }
                    else
                    {
                        dataView = new StringElementScalarDataView(wrappedView, this, filter);
                    }
                    break;
                case Bravoza.ValueType.vtString:
                    dataView = new StringScalarDataView(wrappedView, this, filter);
                    break;
                // An unknown value type gives null and the view opened above stays unused.
                default:
		    return null;
            }
            return new ScalarViewIterator(m_Main, dataView);
        }
        /// <summary>
        /// Clears the object of all elements.
        /// </summary>
        public override void empty()
	{
            logger.DebugFormat("{0}: empty()", m_Name);
            try
            {
                errorIfReadOnly();
                m_CurrentWriter = null;
                // Buffers are cleared and removed before the back-end empty so no pending write
                // arrives afterwards and restores values.
                foreach (BufferBase buf in m_BufferStore)
                {
                    buf.clear();
                }
                // Remove expired buffers from memory
                removeBuffers();
                // Cannot proceed while flusher is active on the server.
                waitforFlusherToFinish();
                // The session has to stop flushing this object before the back-end is emptied.
                m_Session.stopBuffering(this);
                m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
                {
                    m_Wrapped.empty(ref status);
                }, 
                "empty");
                m_Session.getChangedData();
                // The data view has been invalidated, so set their cardinality to 0:
                foreach (BaseView view in m_Views)
                {
                    view.frontendSetEmpty();
                }
                m_Main.m_Card = 0;
                m_Card = 0;
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        /// <summary>
        /// Callback method invoked by the CORBA server. Allows the dataset to respond to any
        /// changes to the view.
        /// </summary>
        internal override void onChanged(int dataversion = -1)
        {
            // The main view is told last; each view gets the same data version.
            foreach (BaseView view in m_Views)
            {
                view.onChanged(dataversion);
            }
            m_Main.onChanged(dataversion);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public double getDouble(ITuple tuple)
        {
            return m_Main.getDouble(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public double getDouble(Bravoza.Tuple tuple)
        {
            return m_Main.getDouble(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public int getInt(ITuple tuple)
        {
            return m_Main.getInt(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public int getInt(Bravoza.Tuple tuple)
        {
            return m_Main.getInt(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public IElement getElement(ITuple tuple)
        {
            return m_Main.getElement(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public IElement getElement(Bravoza.Tuple tuple)
        {
            return m_Main.getElement(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public string getString(ITuple tuple)
        {
            return m_Main.getString(tuple);
        }
        /// <summary>
        /// Method to get data from data view at row specified by tuple.
        /// </summary>
        /// <param name="tuple">Tuple with position of data.</param>
        /// <returns>Data at the specified position.</returns>
        public string getString(Bravoza.Tuple tuple)
        {
            return m_Main.getString(tuple);
        }
        /// <summary>
        /// Gets the set corresponding to one of the dimensions
        /// of the current view.
        /// </summary>
        /// <param name="dimension">Dimension of the view to be obtained.</param>
        /// <returns>Index domain set of that dimension.</returns>
        public ISetData getIndexDomain(int dimension)
        {
            return m_Main.getIndexDomain(dimension);
        }
        /// <summary>
        /// Creates an iterater to fetch the data. This iterator
        /// will be associated with an unkown filter.
        /// </summary>
        /// <param name="tuplesAhead">Tuples-ahead parameter</param>
        /// <returns>Fetched data iterator</returns>
        public IIterator createIterator(int tuplesAhead)
        {
            return m_Main.createIterator(tuplesAhead);
        }
        /// <summary>
        /// Creates an iterater to fetch the data. This iterator
        /// will be associated with an unkown filter.
        /// </summary>
        /// <returns>Fetched data iterator</returns>
        public IIterator createIterator()
        {
            return m_Main.createIterator();
        }
        /// <summary>
        /// Create a tuple object with the same dimension
        /// as the multi-dimensional data.
        /// </summary>
        /// <returns>The created object.</returns>
        public ITuple createTuple()
        {
            return m_Main.createTuple();
        }
        /// <summary>
        /// Creates an element value to be used to initialize
        /// value before assigning to data object.
        /// </summary>
        /// <returns>Uninitizalized element value.</returns>
        public IElement createElementValue()
        {
            return m_Main.createElementValue();
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(ITuple pos, double value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(Bravoza.Tuple pos, double value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(ITuple pos, int value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(Bravoza.Tuple pos, int value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(ITuple pos, IElement value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(Bravoza.Tuple pos, IElement value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(ITuple pos, string value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Set the values of the multi-dimensional data.
        /// </summary>
        /// <param name="pos">The position in the multi-dimensional data.</param>
        /// <param name="value">Value to assign in the multi-dimensional object.</param>
        public void setValue(Bravoza.Tuple pos, string value)
        {
            m_Main.setValue(pos, value);
        }
        /// <summary>
        /// Checks compatibility of a specific tuple with this data.
        /// </summary>
        /// <param name="tup">Tuple to check.</param>
        /// <returns>
        /// Whether the elements match the currently assigned elements in the index domains.
        /// </returns>
        public bool tupleCompatible(ITuple tup)
        {
            return m_Main.tupleCompatible(tup);
        }
        /// <summary>
        /// Checks validity of a specific tuple with this data.
        /// </summary>
        /// <param name="tup">Tuple to check.</param>
        /// <returns>
        /// Whether the elements match the index domains of this data.
        /// </returns>
        public bool tupleValid(ITuple tup)
        {
            return m_Main.tupleValid(tup);
        }
        /// <summary>
        /// Directly insert a value at a specific position in the data.
        /// </summary>
        /// <param name="pos">Tuple with position.</param>
        /// <param name="value">Value to insert.</param>
        public void insert(Bravoza.Tuple pos, double value)
        {
            m_Main.insert(pos, value);
        }
        /// <summary>
        /// Directly insert a value at a specific position in the data.
        /// </summary>
        /// <param name="pos">Tuple with position.</param>
        /// <param name="value">Value to insert.</param>
        public void insert(Bravoza.Tuple pos, int value, bool insertIntoRange)
        {
            m_Main.insert(pos, value, insertIntoRange);
        }
        /// <summary>
        /// Directly insert a value at a specific position in the data.
        /// </summary>
        /// <param name="pos">Tuple with position.</param>
        /// <param name="value">Value to insert.</param>
        public void insert(Bravoza.Tuple pos, int value)
        {
            m_Main.insert(pos, value);
        }
        /// <summary>
        /// Directly insert a value at a specific position in the data.
        /// </summary>
        /// <param name="pos">Tuple with position.</param>
        /// <param name="value">Value to insert.</param>
        public void insert(Bravoza.Tuple pos, IElement value)
        {
            m_Main.insert(pos, value);
        }
        /// <summary>
        /// Directly insert a value at a specific position in the data.
        /// </summary>
        /// <param name="pos">Tuple with position.</param>
        /// <param name="value">Value to insert.</param>
        public void insert(Bravoza.Tuple pos, string value, bool insertIntoRange)
        {
            m_Main.insert(pos, value, insertIntoRange);
        }
        /// <summary>
        /// Directly insert a value at a specific position in the data.
        /// </summary>
        /// <param name="pos">Tuple with position.</param>
        /// <param name="value">Value to insert.</param>
        public void insert(Bravoza.Tuple pos, string value)
        {
            m_Main.insert(pos, value);
        }
        /// <summary>
        /// Writes the buffered values to the underlying Bravoza data.
        /// This might cause exception if now the buffer content is
        /// already written.
        /// </summary>
        /// <returns>Whether the write went OK.</returns>
        public bool flush()
        {
            return m_Main.flush();
        }
        /// <summary>
        /// Syncs this data with the data in the backend by reporting all changes
        /// so far and by invalidating this data, i.e. requiring fresh data
        /// as soon as this data is needed seperately.
        /// </summary>
        public void sync()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: sync", m_Name);
            }
            try
            {
                // Syncing is a read preparation: buffered writes go out and any running flush is
                // waited for.
                this.prepareForRead();
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        /// <summary>
        /// Gets the type of the data object (Multi-dimensional).
        /// </summary>
        /// <returns>Multi-dimensional type.</returns>
        public override DataType DataType
        {
            get
            {
                return Bravoza.DataType.tMultiDimensional;
            }
        }
        /// <summary>
        /// Gets the value type of the data object.
        /// </summary>
        /// <returns>Value type.</returns>
        public override Bravoza.ValueType ValueType
        {
            get
            {
                return m_ValueType;
            }
        }
        /// <summary>
        /// Obtains the dimension of the multi-dimensional data object.
        /// This is a variable between 0 and n, where n is any integer.
        /// </summary>
        public override int Dimension
        {
            get
            {
                return m_Main.Dimension;
            }
        }
        /// <summary>
        /// Total number of values in the data object. If its dimension is 0,
        /// the Cardinality will be 1, and hence the data is scalar.
        /// </summary>
        public override int Cardinality
        {
            get
            {
                return m_Main.Cardinality;
            }
        }
        /// <summary>
        /// Sets all the values in a multi-dimensional structure given
        /// an array of values. This is similar to the PABLO Set statement.
        /// This method is more efficient than looping over all the positions
        /// and setting the values one-by-one. 
        /// </summary>
        /// <param name="values">
        /// Array of values to be assigned to the first values of the
        /// multi-dimensional data.
        /// </param>
        public virtual void setValues(double[] values)
        {
            m_Main.setValues(values);
        }
        /// <summary>
        /// Sets all the values in a multi-dimensional structure given
        /// an array of values. This is similar to the PABLO Set statement.
        /// This method is more efficient than looping over all the positions
        /// and setting the values one-by-one.
        /// The assumption is that the array of values are already in the correct
        /// order (CMO) of the domains specified and assumes no check is performed
        /// on the underlying backend. No elements are created.
        ///
        /// If for instance your multi-dimensional data contains domains i, j and k
        /// and 'values' is 2-dimensional array, then by using the CMO methods
        /// 'values' (containing i x j x k values) will replace the
        /// entire content of the data object. Your values will then be
        /// an 3-dimensional array where the values are iterated j, k and i.
        /// </summary>
        /// <param name="values">
        /// Array of values to be assigned to the first values of the
        /// multi-dimensional data.
        /// </param>
        public virtual void setValuesCMO(double[] values)
        {
            m_Main.setValuesCMO(values);
        }
        /// <summary>
        /// Sets all the values in a multi-dimensional structure given
        /// an array of values. This is similar to the PABLO Set statement.
        /// This method is more efficient than looping over all the positions
        /// and setting the values one-by-one. 
        /// </summary>
        /// <param name="values">
        /// Array of values to be assigned to the first values of the
        /// multi-dimensional data.
        /// </param>
        public virtual void setValues(int[] values)
        {
            m_Main.setValues(values);
        }
        /// <summary>
        /// Sets all the values in a multi-dimensional structure given
        /// an array of values. This is similar to the PABLO Set statement.
        /// This method is more efficient than looping over all the positions
        /// and setting the values one-by-one.
        /// The assumption is that the array of values are already in the correct
        /// order (CMO) of the domains specified and assumes no check is performed
        /// on the underlying backend. No elements are created.
        ///
        /// If for instance your multi-dimensional data contains domains i, j and k
        /// and 'values' is 2-dimensional array, then by using the CMO methods
        /// 'values' (containing i x j x k values) will replace the
        /// entire content of the data object. Your values will then be
        /// an 3-dimensional array where the values are iterated j, k and i.
        /// </summary>
        /// <param name="values">
        /// Array of values to be assigned to the first values of the
        /// multi-dimensional data.
        /// </param>
        public virtual void setValuesCMO(int[] values)
        {
            m_Main.setValuesCMO(values);
        }
        /// <summary>
        /// Sets all the values in a multi-dimensional structure given
        /// an array of values. This is similar to the PABLO Set statement.
        /// This method is more efficient than looping over all the positions
        /// and setting the values one-by-one. 
        /// </summary>
        /// <param name="values">
        /// Array of values to be assigned to the first values of the
        /// multi-dimensional data.
        /// </param>
        public virtual void setValues(string[] values)
        {
            m_Main.setValues(values);
        }
        /// <summary>
        /// Sets all the values in a multi-dimensional structure given
        /// an array of values. This is similar to the PABLO Set statement.
        /// This method is more efficient than looping over all the positions
        /// and setting the values one-by-one.
        /// The assumption is that the array of values are already in the correct
        /// order (CMO) of the domains specified and assumes no check is performed
        /// on the underlying backend. No elements are created.
        ///
        /// If for instance your multi-dimensional data contains domains i, j and k
        /// and 'values' is 2-dimensional array, then by using the CMO methods
        /// 'values' (containing i x j x k values) will replace the
        /// entire content of the data object. Your values will then be
        /// an 3-dimensional array where the values are iterated j, k and i.
        /// </summary>
        /// <param name="values">
        /// Array of values to be assigned to the first values of the
        /// multi-dimensional data.
        /// </param>
        public virtual void setValuesCMO(string[] values)
        {
            m_Main.setValuesCMO(values);
        }
        /// <summary>
        /// Make prepare view of data for setValues and setValuesCMO.
        /// </summary>
        /// <param name="view">View on which set is to be executed.</param>
        internal void prepareForSetValues(MultiDimView view)
        {
            // A buffer holding values is a conflict: another writer's values are flushed, while
            // this view's own pending values are dropped, because setValues will overwrite them.
            if (m_CurrentWriter != null && m_CurrentWriter.m_Buffer != null && m_CurrentWriter.m_Buffer.getCard() > 0)
            {
                if (view != m_CurrentWriter)
                {
                    flushWriter();
                }
                else
                {
                    view.m_Buffer.clear();
                    m_CurrentWriter = null;
                }
            }
            waitforFlusherToFinish();
            onChanged(-1);
            // This view becomes the flusher so that later reads wait for the bulk write to finish.
            m_CurrentFlusher = view.m_DataCallBack; // Become the current one after setValues.
        }
    }
}
