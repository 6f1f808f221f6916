namespace Bravoza.core
{
    using RAPI = rapi4net.RAPI;

    using log4net;

    using System.Collections.Generic;
    using System.Reflection;

    using Bravoza;

    using armi4net;

    /// <summary>
    /// Represents subsets of label sets.
    /// </summary>
    internal sealed class LabelSubSet : BaseLabelSet
    {
  	private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  	private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        // Has the set already retrieved its elements?
        bool m_ElementsRetrieved = false;

        /// <summary>
        /// Constructor that associates this set on the client with its counterpart on the
        /// back-end.
        /// </summary>
        /// <param name="szname">Object's name in back-end.</param>
        /// <param name="wrapped">Corba object.</param>
        /// <param name="session">Bravoza session.</param>
        internal LabelSubSet(RAPI.IData wrapped, Session session, string szname) :
            base(wrapped, session, szname)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: ctor", m_Name);
            }
        }
        /// <summary>
        /// Destructor that gets rid of the object in Corba.
        /// </summary>
        internal override void dtor()
	{
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: dtor", m_Name);
            }
  	    // The callback is deactivated and dropped here; any later use of m_SetCallBack on this set
  	    // needs init() to have run again.
  	    m_SetCallBack.deactivate();
  	    m_SetCallBack = null;
        }
        /// <summary>
        /// Initializes the set data on the server.
        /// </summary>
        internal override void init()
        {
            // The callback must be registered with the core before initSetData, because the
            // back-end is handed this object and may push set data or change notices through it.
            m_SetCallBack = new SubSetCallBack(m_Shared);
            m_Session.Core.activate(m_SetCallBack);
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: initSetData()", m_Name);
            }
            RAPI.SetDataInfo info = null;
            try
            {
                m_Session.m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
                {
                    info = m_Wrapped.initSetData(m_SetCallBack, ref status);
                },
                "initiating the data");

                // An empty parent name means the back-end reported no parent, and a subset cannot
                // be tied into its element space without one, so this is reported as an internal
                // error.
                if (info.ParentSet.Length == 0)
                {
                    m_Session.m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Was not able to determine the parent set for subset " + m_Name + ".");
                }

		// Parent, element space and child registration follow from the parent name in this order:
		// the element space is taken from the parent, and the subset registers itself there and
		// with the parent so deletes and inserts reach it.
		ISetData parent = m_Session.internalGetSet(info.ParentSet);
                m_Parent = (BaseSet)parent;
		m_ElementSpace = m_Parent.getElementSpace();
		m_ElementSpace.registerSet(this);
		m_Parent.registerChildSet(this);
                m_ReadOnly = info.ReadOnly;
            }
            catch (InternalException ie)
            {
                // On failure the half-built set is closed on the client before the exception is
                // rethrown, so no partly registered set is left behind.
                internalClose();
                throw ie;
            }
        }
        /// <summary>
        /// Creates an iterator object that loops over all the elements in the set.
        /// </summary>
        /// <returns>Specialized iterator object.</returns>
        internal override BaseSetIterator internalCreateIterator()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: createIterator()", m_Name);
            }
            // Pending deletes or inserts would make the fetched element list out of date, so
            // everything is flushed first; the iterator then walks a snapshot that matches the
            // back-end.
            if (m_ElementSpace.hasDelete() ||
                    m_TempInserts.Count > 0 || m_RealInserts.Count > 0)
            {
                m_Session.flushAll(true, -1);
            }
            getElements();
            LabelSubSetIterator iter = new LabelSubSetIterator(m_Elements, this,
                    new ErrorHandler(m_Session, m_Name));
            // The iterator is recorded so that a later change notice (onChanged in the base class)
            // can cancel the loop.
            m_Iterators.Add(iter);
            return iter;
        }
        /// <summary>
        /// Creates a label element, to serve as a dummy argument in inSet( IElement ).
        /// </summary>
        /// <returns>The created element.</returns>
        public override IElement createElement()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: createElement()", m_Name);
            }
            // The element is created as non-constant, unlike the iterator's element, so it can be
            // set before being passed to inSet.
            return new Element(this, false);
        }
        /// <summary>
        /// Checks whether the element with this number is in the set.
        /// </summary>
        /// <param name="elnr">Index of the element to check.</param>
        /// <returns>Whether the element is in the set.</returns>
        internal override bool inSet(int elnr)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: inSet()", m_Name);
            }
            // Reads must see pending writes, so a flush is triggered first when the element space
            // decides one is due.
            m_ElementSpace.checkFlushNeeded();
            getElements();
            // Negative element numbers are temporary elements that exist only on the client, so
            // only the temporary insert map can hold them; the fetched list and the real inserts
            // are not consulted.
            if (elnr < 0)
            {
                return m_TempInserts.ContainsKey(elnr);
            }
            if (m_Elements.Contains(elnr))
            {
                return true;
            }
            return m_RealInserts.ContainsKey(elnr);
        }
        /// <summary>
        /// Checks whether the element with the specified index is in the set.
        /// This checks takes into account temporarily inserted temporaty elements.
        /// </summary>
        /// <param name="elnr">Element to check in the set.</param>
        /// <returns>Whether or not the element is in the set.</returns>
        internal override bool checkInSetForWrite(int elnr)
        {
            // Unlike inSet, no flush check runs here, so pending inserts count as members while
            // writes are being buffered.
            if (elnr < 0)
            {
                return m_TempInserts.ContainsKey(elnr);
            }
            getElements();
            if (m_Elements.Contains(elnr))
            {
                return true;
            }
            return m_RealInserts.ContainsKey(elnr);
        }
        /// <summary>
        /// Adds the current element to this set permanently.
        /// </summary>
        internal override void addRealElement()
        {
            // The element goes into this set's pending real inserts with flag true, marking it as
            // added here directly rather than passed up from a child.
            reserveReal();
            m_RealInserts.Add(getStoredElement(), true);
            // A parent set must contain every element of its subsets, so the insert is passed up
            // the chain of parents.
            Parent.addRealChildElement();
        }
        /// <summary>
        /// Adds the current element to this set as temporary element.
        /// </summary>
        internal override void addTempElement()
        {
            // When reserveTemp returns true the stored element is handled as a real insert;
            // otherwise it is kept as a temporary insert and passed up as temporary.
            if (reserveTemp())
            {
                addRealElement();
            }
            else
            {
                m_TempInserts.Add(getStoredElement(), true);
                Parent.addTempChildElement();
            }
        }
        /// <summary>
        /// Adds the current element as a temporary element.
        /// Also propagates new state to parent. Used by the data-handling layer.
        /// </summary>
        internal override void addNewElement()
        {
            // Same split as addTempElement, but the parent is told through addNewChildElement so
            // the new-element path is kept up the chain.
            if (reserveTemp())
            {
                addRealElement();
            }
            else
            {
                m_TempInserts.Add(getStoredElement(), true);
                Parent.addNewChildElement();
            }
        }
        /// <summary>
        /// Notify this set that a child set has added this element.
        /// </summary>
        internal override void addNewChildElement()
        {
            // A child's insert is recorded here with flag false, marking it as inherited rather
            // than added to this set directly; an existing entry is overwritten with false and not
            // passed up again, since the parent already knows it.
            if (!reserveTemp())
            {
                if (m_TempInserts.ContainsKey(getStoredElement()))
                {
                    m_TempInserts[getStoredElement()] = false;
                    return;
                }
                m_TempInserts.Add(getStoredElement(), false);
                Parent.addTempChildElement();
            }
            return;
        }
        /// <summary>
        /// Notify this set that a child set has added this element.
        /// This child set is a real child.
        /// </summary>
        internal override void addRealChildElement()
        {
            // An element already among the fetched members needs no pending insert, and the parent
            // must already hold it, so the call stops here.
            getElements();
            if (m_Elements.Contains(getStoredElement()))
            {
                return;
            }
            if (!reserveReal())
            {
                // A second notice for the same element only resets its flag to false and does not
                // notify the parent again, which avoids duplicate keys higher up.
                if (m_RealInserts.ContainsKey(getStoredElement()))
                {
                    m_RealInserts[getStoredElement()] = false;
                    return;
                }
                m_RealInserts.Add(getStoredElement(), false);
                Parent.addRealChildElement();
            }
        }
        /// <summary>
        /// Notify this set that one of its child sets have added this element.
        /// </summary>
        internal override void addTempChildElement()
        {
            // Same rule as addNewChildElement: a repeated notice only marks the entry as inherited
            // and stops passing it up.
            if (!reserveTemp())
            {
                if (m_TempInserts.ContainsKey(getStoredElement()))
                {
                    m_TempInserts[getStoredElement()] = false;
                    return;
                }
                m_TempInserts.Add(getStoredElement(), false);
                Parent.addTempChildElement();
            }
        }
        /// <summary>
        /// Return element given its ordinal number.
        /// </summary>
        /// <param name="ord">ordinal.</param>
        /// <returns>Element number.</returns>
        internal override int ordToElNr(int ord)
        {
            // Ordinals are positions in the fetched list, so pending deletes and inserts are
            // flushed first or the positions would not match the back-end.
            if (m_ElementSpace.hasDelete() || m_TempInserts.Count > 0 || m_RealInserts.Count > 0)
            {
                m_Session.flushAll(true, -1);
            }
            getElements();
            // Ordinals are 1-based: ord 1 maps to m_Elements[0] and ord m_Card to the last entry.
            // An ordinal beyond the cardinality returns the fixed value -538976289, which
            // getElNrDataLoaded also returns for a missing element.
            if (ord > m_Card)
            {
                return BaseElement.ElementNotPresent;
            }
            return m_Elements[ord - 1];
        }
        /// <summary>
        /// Find element's ordinal number.
        /// </summary>
        /// <returns>Element's internal number.</returns>
        internal override int elnrToOrd()
        {
            if ( m_ElementSpace.hasDelete() || m_TempInserts.Count > 0 || m_RealInserts.Count > 0 )
            {
                m_Session.flushAll( true, -1 );
            }
            getElements();
            // IndexOf is 0-based, so an element at index 2 has ordinal 3; -1 means the element is
            // not in the set.
            int index = m_Elements.IndexOf(getStoredElement());
            if (index == -1)
            {
                return -1;
            }
            return index+1;
        }
        /// <summary>
        /// Callback method invoked by the Core whenever another thread in the Bravoza backend changes the set
        /// while we have this open. Its purpose is to indicate that the content has changed.
        /// </summary>
        internal override void onChanged(int dataversion = -1)
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: onChanged", m_Name);
            }
            // We need to cancel the iteration loop. Tell the base class to do that.
            base.onChanged(-1);
            // We also need to make sure the data will be fetched next time
            // in case someone wants to interrupt the callback and use a Begin-End loop in between callbacks
            m_ElementsRetrieved = false;
            // Set the data state to changed.
            m_Shared.setDataStatus(SharedElementArray.DataStatus.none);
        }
        /// <summary>
        /// Retrieves the data from the Bravoza backend, but only if the data is needed,
        /// i.e. when the data state of the set is not correct.
        /// </summary>
        internal override void getElements()
        {
            // m_ElementsRetrieved short-cuts repeated calls; onChanged clears it so a change
            // notice forces a new fetch.
            if (m_ElementsRetrieved)
            {
                return;
            }
            SharedElementArray.DataStatus status = m_Shared.getDataStatus();
            if (status == SharedElementArray.DataStatus.fullyRetrieved)
            {
                return; // The data was there, and is still retrieved.
            }
            if (status == SharedElementArray.DataStatus.none)
            {
                internalGetCardinality(); // Make sure we know the cardinality.
                // An empty set needs no request: it is marked fully retrieved at once, so no wait
                // is started for data that never comes.
                if (m_Card == 0)
                {
                    m_Shared.setDataStatus(SharedElementArray.DataStatus.fullyRetrieved);
                }
                else
                {
                    // The request number ties the asynchronous reply to this request, and
                    // waitForData blocks until the reply arrives or the session timeout passes.
                    int reqnr = m_Shared.prepareRetrieveElements(m_Card);
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("{0}: getSetData(reqnr:{1})", m_Name, reqnr);
                    }
                    m_Wrapped.getSetData(reqnr);
                    m_Shared.waitForData(m_Session.Timeout, "set data");
                }
                // Only the none status leads to a fetch; any other status that is not fully
                // retrieved returns without setting the flag, so a later call checks again.
                m_ElementsRetrieved = true;
            }
        }
        /// <summary>
        /// Empty the set by means of Corba call.
        /// </summary>
        public override void empty()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: empty()", m_Name);
            }
            try
            {
                errorIfReadOnly();
                // An empty set skips everything, including the back-end call; pending inserts
                // count, so a set holding only those is emptied too.
                if (internalGetCardinality() > 0)
                {
                    // Before the pending inserts are dropped, the parent's matching entries are
                    // set to true; in this code true marks an element added to that set directly,
                    // so the parent keeps them once the child no longer holds them.
                    foreach (KeyValuePair<int, bool> p in m_TempInserts)
                    {
                        if (m_Parent.m_TempInserts.ContainsKey(p.Key))
                        {
                            m_Parent.m_TempInserts[p.Key] = true;
                        }
                    }
                    foreach (KeyValuePair<int, bool> p in m_RealInserts)
                    {
                        if (m_Parent.m_RealInserts.ContainsKey(p.Key))
                        {
                            m_Parent.m_RealInserts[p.Key] = true;
                        }
                    }
                    // The client copies are cleared before the back-end call, and getChangedData
                    // then pulls in what the server changed.
                    emptyRecursive();
                    m_ErrorHandler.safeCall(delegate(ref RAPI.Status status)
                    {
                        m_Wrapped.empty(ref status);
                    }, "empty");
                    m_Session.getChangedData();
                }
            }
            catch (InternalException ie)
            {
                m_ErrorHandler.handleException(ie);
            }
        }
        /// <summary>
        /// Internal method, which recursively empties this set.
        /// </summary>
        internal override void emptyRecursive()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: emptyRecursive", m_Name);
            }
            // Each child set is emptied too, since a subset cannot keep elements its parent has
            // lost.
            m_Shared.prepareEmpty();
            errorIfReadOnly();
            m_Elements.Clear();
            m_RealInserts.Clear();
            m_TempInserts.Clear();
            m_Card = 0;
            foreach (BaseSet childSet in m_ChildSets)
            {
                childSet.emptyRecursive();
            }
        }
        private BaseLabelSet Parent
        {
            get
            {
                return (BaseLabelSet)m_Parent;
            }
        }
        public override int getElNrDataLoaded(string label)
        {
            // Only elements already fetched into m_Elements are found here; nothing is fetched or
            // flushed, so a missing element gives -538976289.
            int elnr = this.labelSpace.m_Shared.getElement(label);
            if (m_Elements.Contains(elnr))
            {
                return elnr;
            }
            else
            {
                return BaseElement.ElementNotPresent;
            }
        }
        public override void dataAvailable()
        {
            // Labels must be available before the elements, because element numbers are resolved
            // through the label space.
            labelSpace.m_Shared.waitForData(m_Session.Timeout, "labels");
            getElements();
        }
    }
    /// <summary>
    /// Class of objects that enable iteration over subsets of elements.
    /// </summary>
    internal class LabelSubSetIterator : BaseSubSetIterator
    {
        // Specify the logger
	private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  	private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elements">Array of elements of parent set.</param>
        public LabelSubSetIterator(List<int> elements, BaseSet parent, ErrorHandler errorHandler) :
            base(elements, parent, errorHandler)
        {
            // The iterator's element is created as constant and handed out through a ConstElement,
            // so callers can read the current position but not change it.
            m_Element = new Element(parent, true);
            m_ElementWrapper = new ConstElement( m_Parent.Session, m_Element);
        }
        /// <summary>
        /// Increments iterator to first element whose first label is
        /// equal to or greater than the specified element.
        /// </summary>
        /// <param name="label">The specified element.</param>
        /// <returns>
        /// true if successful, else false.
        /// </returns>
        public override bool lowerBoundLabel(string label)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: lowerBoundLabel({1})", m_Parent.m_Name, label);
            }
            try
            {
                // An unknown label makes the lookup throw; it is turned into false, meaning no
                // position was found.
                int elnr = m_Parent.getElementSpace().getElement(label);
                return searchElnr(elnr);
            }
            catch (InternalException)
            {
                return false;
            }
        }
        /// <summary>
        /// Not supported for LabelSubSets.
        /// </summary>
        /// <param name="label">Nr of the specified element.</param>
        /// <returns>
        /// true if successful, else false.
        /// </returns>
        public override bool lowerBoundLabel(int label)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: lowerBoundLabel({1})", m_Parent.m_Name, label);
            }
            // Lookup by element number is refused for label sets; callers must pass a label
            // string.
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Iterator on label set.");
            return false;
        }
    }
}
