/*
 * Models a one-dimensional set of element numbers on top of a wrapped rapi4net data object, and
 * buffers local changes until they are flushed. Additions wait in m_TempInserts and m_RealInserts
 * and removals wait in m_MyDeleteElements. Each buffer grows in doubling steps whose bytes are
 * reserved from the session, and flushInserts and flushDeletes send the buffers to m_Wrapped in
 * batches of MaxTransmitSize/4 ids. Cardinality combines a cached server count with the pending
 * insert counts, and onChanged drops that cache and marks every open iterator out of date.
 * Lifetime is reference-counted: removing an iterator or a child set releases one reference, and
 * internalClose frees the wrapped object and the registrations once the count reaches zero.
 */
using System;
using System.Collections.Generic;
using rapi4net.RAPI;
using log4net;

namespace Bravoza.core
{
    internal abstract class BaseSet : BaseData, ISetData
    {
        /// <summary>
        /// Element numbers loaded by getElements. BaseSubSetIterator binds to this list and
        /// searches it with BinarySearch, so it is expected in ascending order.
        /// </summary>
        internal List<int> m_Elements = new List<int>();
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace."+System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Element space the set belongs to. elementCompatible and remove compare it by reference,
        /// and internalClose unregisters from it.
        /// </summary>
        internal ElementSpace m_ElementSpace;
        protected LabelRootSetCallBack m_SetCallBack;
        /// <summary>
        /// Starts at 1 for the creator. close, internalClose, removeIterator and the iterator
        /// cleanup in close and closeAll each decrement it, and internalClose releases everything
        /// once it is zero or below.
        /// </summary>
        internal int m_RefCount;
        /// <summary>
        /// Set this one was derived from. isSubSetOf walks this chain, and internalClose
        /// unregisters from it.
        /// </summary>
        protected BaseSet m_Parent;
        protected List<BaseSet> m_ChildSets = new List<BaseSet>();
        protected SharedElementArray m_Shared;
        protected List<BaseSetIterator> m_Iterators = new List<BaseSetIterator>();
        internal BaseSet m_ReadOnlyDomain;

        /// <summary>
        /// Initial growth step for the three pending buffers. Each step is doubled before it is
        /// reserved, so the first reservation covers 16 entries.
        /// </summary>
        internal const int START_STEP = 8;
        /// <summary>
        /// Pending additions keyed by element number, which reserveTemp logs as new elements. Their
        /// count is added to the cardinality until they are flushed.
        /// </summary>
        internal Dictionary<int, bool> m_TempInserts = new Dictionary<int, bool>();
        protected int m_lastStepTemp = START_STEP;
        /// <summary>
        /// Number of temp entries already paid for with session buffer bytes, at 5 bytes each.
        /// </summary>
        protected int m_reservedsizeTemp;


        /// <summary>
        /// Pending additions of existing elements (see reserveReal). flushInserts sends only the
        /// keys whose value is true.
        /// </summary>
        internal Dictionary<int, bool> m_RealInserts = new Dictionary<int, bool>();
        protected int m_lastStepReal = START_STEP;
        protected int m_reservedsizeReal;


        /// <summary>
        /// Element numbers waiting to be deleted on the server. m_reservedDelete tracks the
        /// capacity paid for, at 4 bytes per id.
        /// </summary>
        protected List<int> m_MyDeleteElements = new List<int>();
        protected int m_lastStepDel = START_STEP;
        protected int m_reservedDelete;



        internal BaseSet(rapi4net.RAPI.IData wrappedData, Session session, string szName) :
            base(wrappedData, session, szName)
        {
            // The creating caller holds the first reference.
            m_RefCount = 1;
            m_Shared = new SharedElementArray(this);
            // The shared element array also serves as the error handler for every call on this
            // set.
            m_ErrorHandler = m_Shared;
        }




        /// <summary>
        /// Drops all references and disposes each iterator without touching the reference count or
        /// the server object. internalClose is the path that releases server-side resources.
        /// </summary>
        internal override void dtor()
        {
            m_ElementSpace = null;
            m_Elements = null;
            m_TempInserts = null;
            m_RealInserts = null;
            m_MyDeleteElements = null;
            m_Parent = null;
            m_ChildSets = null;
            m_Shared = null;
            m_ReadOnlyDomain = null;
            foreach (BaseSetIterator it in m_Iterators)
            {
                it.dtor();
            }
            m_Iterators = null;
            base.dtor();
        }


        internal ElementSpace getElementSpace()
        {
            return m_ElementSpace;
        }

        /// <summary>
        /// Each user close drops one reference and one user count, and stops there while other
        /// users remain. Otherwise it disposes the iterators, one reference each, and if the count
        /// is then zero or below it calls internalClose, which decrements once more before testing.
        /// Example: a fresh set with count 1 goes to 0 here, then to -1 in internalClose, and is
        /// released.
        /// </summary>
        public override void close()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: close()", m_Name);
            }
            m_RefCount--;
            m_UsedByUser--;
            if (m_UsedByUser > 0)
            {
                return;
            }

            foreach (BaseSetIterator it in m_Iterators)
            {
                it.dtor();
                m_RefCount--;
            }
            m_Iterators.Clear();
            if (m_RefCount <= 0)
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
        }

        /// <summary>
        /// Closes regardless of m_UsedByUser. It disposes every iterator and then lets
        /// internalClose decide from the remaining count whether to release.
        /// </summary>
        internal override void closeAll()
        {
            foreach (BaseSetIterator it in m_Iterators)
            {
                it.dtor();
                m_RefCount--;
            }
            m_Iterators.Clear();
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
        /// Decrements the count and releases only when it drops to zero or below. Pending inserts
        /// and deletes are pushed through the session first, while m_Wrapped is still open.
        /// Unregistering from the parent calls the parent's internalClose, so closing a child can
        /// cascade up the chain. m_Session is cleared last because every earlier step uses it.
        /// </summary>
        internal override void internalClose()
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: internalClose()", m_Name);
            }
            m_RefCount--;
            if (m_RefCount <= 0)
            {
                if (m_TempInserts.Count > 0 ||
                m_RealInserts.Count > 0 ||
                m_MyDeleteElements.Count > 0)
                {
                    m_Session.flushAll(true);
                }

                if (m_Parent != null)
                {
                    m_Parent.unregisterChildSet(this);
                    m_Parent = null;
                }
                if (m_ElementSpace != null)
                {
                    m_ElementSpace.unregisterSet(this);
                    m_ElementSpace = null;
                }
                m_Wrapped.close();
                m_Wrapped = null;

                m_Session.closeData(this);
                m_Session = null;
            }
        }

        /// <summary>
        /// A set has one dimension, and its value is a boolean membership flag (see ValueType).
        /// </summary>
        public override int Dimension { get { return 1; } }

        internal void increaseRefCnt()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: increaseRefCnt =>{1}", m_Name, m_RefCount + 1);
            }
            m_RefCount++;
        }

        /// <summary>
        /// Only adds the child to m_ChildSets. unregisterChildSet later removes it and calls
        /// internalClose on this set.
        /// </summary>
        internal void registerChildSet(BaseSet child)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: registerChildSet", m_Name);
            }
            m_ChildSets.Add(child);
        }
        protected void unregisterChildSet(BaseSet child)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: unregisterChildSet", m_Name);
            }
            m_ChildSets.Remove(child);
            // Removing a child gives up one reference on this set, which can close it when that
            // was the last one.
            internalClose();
        }


        /// <summary>
        /// Marks each iterator out of date, so its next and element access report an error until
        /// reset. It also invalidates the cached cardinality, where -1 means unknown. dataVersion
        /// is not used here.
        /// </summary>
        internal override void onChanged(int dataVersion = -1)
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: onChanged", m_Name);
            }
            foreach (BaseSetIterator it in m_Iterators)
            {
                it.setOutOfDate();
            }
            m_Card = -1;
        }


        /// <summary>
        /// Returns to the session the bytes counted by the growth steps and restarts all three
        /// steps. Example: 16 real and 8 temp entries reserved with 3 deletes pending gives
        /// 4*(16+8+3) + (16+8) = 132 bytes. It clears the delete list but leaves both insert
        /// dictionaries as they are.
        /// </summary>
        internal void resetBufferSizes()
        {
            //includes buffer of element ids
            int freebytes = 4 * (m_reservedsizeReal + m_reservedsizeTemp + m_MyDeleteElements.Count) +
            (m_reservedsizeReal + m_reservedsizeTemp); //booleans
            m_Session.returnBufferSize(freebytes);
            //all buffers are cleared after flush
            m_reservedsizeReal = 0;
            m_reservedsizeTemp = 0;
            m_MyDeleteElements.Clear();
            m_reservedDelete = 0;
            m_lastStepDel = START_STEP;
            m_lastStepReal = START_STEP;
            m_lastStepTemp = START_STEP;
        }


        public override DataType DataType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: getType()", m_Name);
                }
                return DataType.tSet;
            }
        }
        public override ValueType ValueType
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: getValueType()", m_Name);
                }
                return ValueType.vtBool;
            }
        }


        /// <summary>
        /// Pending deletes anywhere in the element space are flushed first, because the server
        /// count would not reflect them. The server count is fetched only when the cache holds -1,
        /// and then the pending inserts are added: a cached 10 with 2 real and 1 temp insert gives
        /// 13.
        /// </summary>
        internal int internalGetCardinality()
        {
            if (m_ElementSpace.hasDelete())
            {
                m_Session.flushAll(true);
            }
            if (m_Card == -1)
            {
                m_ErrorHandler.safeCall(callGetCardinality, "getCardinality");
            }
            return m_Card + m_RealInserts.Count + m_TempInserts.Count;
        }

        private void callGetCardinality(ref rapi4net.RAPI.Status status)
        {
            m_Card = m_Wrapped.getCardinality(ref status);
        }

        /// <summary>
        /// Returns -1 after the error handler has processed a failure.
        /// </summary>
        public override int Cardinality
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("{0}: getCardinality()", m_Name);
                }
                try
                {
                    return internalGetCardinality();
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Looks the element up by its element number through inSet, and returns false after a
        /// handled failure.
        /// </summary>
        public bool contains(IElement elem)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: contains({1})", m_Name, ((BaseElement)elem).ElementNr);
            }
            try
            {
                return inSet(((BaseElement)elem).ElementNr);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        abstract internal int ordToElNr(int ord);
        abstract internal int elnrToOrd();
        abstract internal bool inSet(int elem);
        abstract internal int internalAddLabel(string label);
        abstract internal int internalAddLabel(int label);
        abstract internal void emptyRecursive();

        /// <summary>
        /// Rejects read-only sets, then drops unsent local inserts and deletes before emptying the
        /// set and its children through emptyRecursive.
        /// </summary>
        public virtual void emptyAll()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: emptyAll", m_Name);
            }
            try
            {
                errorIfReadOnly();
                clearBuffers();
                emptyRecursive();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }


        abstract internal bool checkInSetForWrite(int elem);
        internal abstract void addRealChildElement();
        internal abstract void getElements();


        /// <summary>
        /// The base versions reject lookup by label, and a subclass overrides the one that matches
        /// its label type. The string version's message states that labels are integers.
        /// </summary>
        public virtual bool contains(string label)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: constains({1})", m_Name, label);
            }
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Label type is integer.");
            return false;
        }
        public virtual bool contains(int label)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: contains({1})", m_Name, label);
            }
            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Label type is not integer.");
            return false;
        }

        public abstract void add(int label);
        public abstract void add(string label);
        public abstract void appendLabels(string[] labels);
        public abstract void setLabels(string[] labels);
        public abstract void appendLabels(int[] labels);
        public abstract void setLabels(int[] labels);

        public abstract void add(IElement element);

        /// <summary>
        /// An element is compatible when its set shares this set's element space, compared by
        /// reference.
        /// </summary>
        public bool elementCompatible(IElement pos)
        {
            if (m_ElementSpace != ((BaseElement)pos).getSet().getElementSpace())
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Read-only sets and elements from a different element space are reported as errors.
        /// Otherwise the element number is queued through deleteElNr.
        /// </summary>
        public virtual void remove(IElement element)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: deleteElement({1})", m_Name, ((BaseElement)element).ElementNr);
            }
            try
            {
                errorIfReadOnly();
                BaseElement be = (BaseElement)element;
                if (be.getSet().getElementSpace() != m_ElementSpace)
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "This is not an element of " + m_ElementSpace.m_Name + ".");
                }
                deleteElNr(be.ElementNr);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }
        public abstract void remove(int label);
        public abstract void remove(string label);


        /// <summary>
        /// Sends the real inserts in batches, using MaxTransmitSize/4 element ids per batch.
        /// clearFirst only applies to the first batch. The return value is the number of batches
        /// sent. Example: with a MaxTransmitSize of 400 and 250 true entries, batches of 100, 100
        /// and 50 are sent and 3 is returned.
        /// </summary>
        internal int flushInserts(int requestNr, bool clearFirst, DateTime? timeout = null)
        {
            // When nothing is pending, no batch is sent, the flush count is unchanged and the
            // buffer counters are left as they are.
            if (m_RealInserts.Count == 0)
            {
                return 0;
            }
            List<int> elemes = new List<int>();
            // Each id takes 4 bytes, so a batch of bufmax ids fits in MaxTransmitSize bytes.
            int bufmax = m_Session.m_Config.MaxTransmitSize / 4;
            int ret = 0;
            // Entries whose value is false are not sent, but they are cleared with the rest after
            // the loop.
            foreach (KeyValuePair<int, bool> k in m_RealInserts)
            {
                if (k.Value)
                {
                    elemes.Add(k.Key);
                }
                // The batch is sent once it holds bufmax ids, so each batch carries
                // at most bufmax ids.
                if (elemes.Count >= bufmax)
                {
                    ret++;
                    // Every batch sent raises the session's active flush count once and reuses the
                    // same request number.
                    m_Session.increaseActiveFlushCount(timeout);

                    logger.InfoFormat("{0}: flushInserts(reqnr:{1})", m_Name, requestNr);
                    m_Wrapped.flushInserts(requestNr, elemes.ToArray(), clearFirst);
                    elemes.Clear();
                    clearFirst = false;
                }
            }
            if (elemes.Count > 0)
            {
                ret++;
                m_Session.increaseActiveFlushCount(timeout);
                logger.InfoFormat("{0}: flushInserts(reqnr:{1})", m_Name, requestNr);
                m_Wrapped.flushInserts(requestNr, elemes.ToArray(), clearFirst);
            }
            // Restarts the growth step, so the next insert reserves from START_STEP again.
            m_RealInserts.Clear();
            m_lastStepReal = START_STEP;
            m_reservedsizeReal = 0;
            return ret;
        }

        /// <summary>
        /// Sends the pending deletes in one call when they fit in MaxTransmitSize/4 ids, and
        /// otherwise in consecutive segments of that size. Example: bufmax 100 and 250 deletes give
        /// segments of 100, 100 and 50, while exactly 100 deletes go in a single call. Unlike
        /// flushInserts, it does not report how many calls were made.
        /// </summary>
        internal void flushDeletes(int requestNr, DateTime? timeout)
        {
            if (m_MyDeleteElements.Count == 0)
            {
                return;
            }
            int bufmax = m_Session.m_Config.MaxTransmitSize / 4;
            if (m_MyDeleteElements.Count > bufmax)
            {
                int count = m_MyDeleteElements.Count;
                int p = 0;
                // Full segments reuse this array, and the last, shorter segment gets its own array
                // sized to the remainder.
                int[] seg = new int[bufmax];
                while (count > 0)
                {
                    if (count >= bufmax)
                    {
                        for (int b = 0; b < bufmax; b++)
                        {
                            seg[b] = m_MyDeleteElements[b + p];
                        }
                        p += bufmax;
                        count -= bufmax;
                    }
                    else
                    {
                        seg = new int[count];
                        for (int b = 0; b < count; b++)
                        {
                            seg[b] = m_MyDeleteElements[b + p];
                        }
                        count = 0;
                    }
                    // One flush count is added per segment sent.
                    m_Session.increaseActiveFlushCount(timeout);

                    logger.InfoFormat("{0}: flushDeletes(reqnr:{1})", m_Name, requestNr);
                    m_Wrapped.flushDeletes(requestNr, seg);
                }
            }
            else
            {
                m_MyDeleteElements.TrimExcess();
                m_Session.increaseActiveFlushCount(timeout);
                logger.InfoFormat("{0}: flushDeletes(reqnr:{1})", m_Name, requestNr);
                m_Wrapped.flushDeletes(requestNr, m_MyDeleteElements.ToArray());
            }

            // Clears the list and its capacity and restarts the delete growth step.
            m_MyDeleteElements.Clear();
            m_MyDeleteElements.TrimExcess();
            m_lastStepDel = START_STEP;
            m_reservedDelete = 0;
        }


        /// <summary>
        /// Ignores elements that checkInSetForWrite rejects. On the first delete after a reset, and
        /// whenever the list reaches its paid-for capacity, it doubles the step, reserves 4 bytes
        /// per id, grows Capacity by the step and signals the element space. hasDelete then makes
        /// cardinality and iterator reset flush before reading. Steps go 16, 32, 64, so the
        /// reserved counts go 16, 48, 112.
        /// </summary>
        internal virtual void deleteElNr(int elnr)
        {
            if (!checkInSetForWrite(elnr))
            {
                return;
            }
            setStoredElement(elnr);
            if (m_MyDeleteElements.Count >= m_reservedDelete)
            {
                m_lastStepDel <<= 1;
                // A refused reservation is requested once more.
                if (!m_Session.reserveBuffer(m_lastStepDel * 4))
                {
                    m_Session.reserveBuffer(m_lastStepDel * 4);
                }

                m_MyDeleteElements.Capacity = m_MyDeleteElements.Count + m_lastStepDel;

                m_reservedDelete += m_lastStepDel;
                m_ElementSpace.signalDelete();
            }
            // The id appended is read back from ElementSpace.StackElnr, where setStoredElement put
            // it above.
            m_MyDeleteElements.Add(getStoredElement());
        }


        /// <summary>
        /// Grows the temp reservation once m_TempInserts has reached it. The step doubles first and
        /// 5 bytes per entry are reserved, so from START_STEP the reserved size goes 16, 48, 112.
        /// If the first request is refused, it is made again, the reserved size restarts at the
        /// current step, and only in that case true is returned.
        /// </summary>
        internal bool reserveTemp()
        {
            if (m_TempInserts.Count >= m_reservedsizeTemp)
            {
                m_lastStepTemp <<= 1;
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("{0}: reserve memory for new elements", m_Name);
                }
                if (!m_Session.reserveBuffer(m_lastStepTemp * 5))
                {//4 bytes for element, 1 for boolean
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("{0}: reserve memory for new elements", m_Name);
                    }
                    m_Session.reserveBuffer(m_lastStepTemp * 5);
                    m_reservedsizeTemp = m_lastStepTemp;
                    return true;
                }

                m_reservedsizeTemp += m_lastStepTemp;

            }
            return false;
        }


        /// <summary>
        /// Uses the same growth scheme as reserveTemp, applied to m_RealInserts and
        /// m_reservedsizeReal.
        /// </summary>
        internal bool reserveReal()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("reserveReal");
            }
            if (m_RealInserts.Count >= m_reservedsizeReal)
            {
                m_lastStepReal <<= 1;
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("{0}: reserve memory for existing elements", m_Name);
                }
                if (!m_Session.reserveBuffer(m_lastStepReal * 5))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("{0}: reserve memory for existing elements", m_Name);
                    }
                    m_Session.reserveBuffer(m_lastStepReal * 5);
                    m_reservedsizeReal = m_lastStepReal;
                    return true;
                }
                m_reservedsizeReal += m_lastStepReal;
            }
            return false;
        }


        /// <summary>
        /// Discards pending inserts and deletes without sending them and restarts all growth steps
        /// at START_STEP.
        /// </summary>
        internal void clearBuffers()
        {
            m_TempInserts.Clear();
            m_reservedsizeTemp = 0;
            m_lastStepTemp = START_STEP;
            m_RealInserts.Clear();
            m_reservedsizeReal = 0;
            m_lastStepReal = START_STEP;
            m_MyDeleteElements.Clear();
            m_MyDeleteElements.TrimExcess();
            m_reservedDelete = 0;
            m_lastStepDel = START_STEP;
        }

        /// <summary>
        /// Each iterator accounts for one reference, which is released here after the iterator is
        /// disposed.
        /// </summary>
        internal void removeIterator(BaseSetIterator it)
        {
            m_Iterators.Remove(it);
            it.dtor();
            m_RefCount--;
        }

        public abstract IElement createElement();
        public abstract void dataAvailable();

        protected int getStoredElement()
        {
            return ElementSpace.StackElnr;
        }

        /// <summary>
        /// deleteElNr uses this pair to pass an element number through ElementSpace.StackElnr.
        /// </summary>
        protected void setStoredElement(int elnr) {
            ElementSpace.StackElnr = elnr;
        }


        abstract internal BaseSetIterator internalCreateIterator();

        /// <summary>
        /// Returns null after the error handler has processed a failure.
        /// </summary>
        public ISetIterator createIterator()
        {
            try
            {
                return internalCreateIterator();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                return null;
            }
        }

        /// <summary>
        /// Walks the parent chain, and with recursive false only the direct parent counts. Example:
        /// C derived from B and B from A gives false for C.isSubSetOf(A, false) and true for
        /// C.isSubSetOf(A, true). A root set returns false for any non-null aSet.
        /// </summary>
        internal bool isSubSetOf(BaseSet aSet, bool recursive)
        {
            if (m_Parent == aSet)
            {
                return true;
            }
            else if (m_Parent == null)
            {
                return false;
            }
            else
            {
                return recursive && m_Parent.isSubSetOf(aSet, recursive);
            }
        }

    }
}
