using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core
{
  ///<summary>
  ///Subset of integers.
  ///</summary>
  internal sealed class IntegerSubSet : BaseSet
  {
    /// <summary>
    /// Two loggers per class: this one for ordinary logging, and "trace." plus the full type name
    /// for per-call tracing, so tracing can be switched on separately.
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly ILog tracer = LogManager.GetLogger("trace."+MethodBase.GetCurrentMethod().DeclaringType.FullName);

    /// <summary>
    /// True once this instance has fetched its elements. onChanged clears it, so the next
    /// getElements asks again.
    /// </summary>
    private bool m_ElementsRetrieved;

    public IntegerSubSet(rapi4net.RAPI.IData wrappedData, Session session, string szName)
      : base(wrappedData, session, szName)
    {
      if(tracer.IsDebugEnabled)
        tracer.Debug("ctor");
    }

    ///<summary>
    /// Initialize the set on the first use. This method is called as soon as the first action
    /// on the set is performed that requires it to be initiated with BRAVOZA.
    ///</summary>
    internal override void init()
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: init", m_Name);

      // The callback must exist and be activated before initSetData, because that call passes it
      // and the engine delivers set data through it.
      m_SetCallBack = new SubSetCallBack(this.m_Shared);
      m_Session.Core.activate((ISkeletonObject)m_SetCallBack);

      if (logger.IsDebugEnabled) {
        logger.DebugFormat("{0}: initSetData()", m_Name);
      }

      rapi4net.RAPI.SetDataInfo info = null;
      try {
        /* get the required information*/
        m_Session.m_ErrorHandler.safeCall(
          delegate(ref Status status)
          {
            info = this.m_Wrapped.initSetData(this.m_SetCallBack, ref status);
          }, "initiating the data");

        // A subset with no parent cannot share an element space, so an empty parent name is
        // reported as an internal error.
        if (info.ParentSet.Length == 0)
          m_Session.m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Was not able to determine the parent set for subset " + m_Name + ".");

        ISetData parentset = m_Session.internalGetSet(info.ParentSet);
        m_Parent = (BaseSet)parentset;
        // The parent registration must come before registerSet, because m_ElementSpace is taken
        // from the parent.
        m_Parent.registerChildSet(this);
        m_ElementSpace = m_Parent.getElementSpace();
        m_ReadOnly = info.ReadOnly;
        m_ElementSpace.registerSet(this);
      }
      catch(InternalException e) {
        // Releases the partly initialised set, including the activated callback, before
        // rethrowing.
        internalClose();
        throw e;
      }
    }

    internal override BaseSetIterator internalCreateIterator()
    {
      if (logger.IsInfoEnabled) {
        logger.InfoFormat("{0}: createIterator()", m_Name);
      }

      // Pending deletes or inserts are flushed first, so the iterator sees a snapshot that
      // includes them.
      if (m_ElementSpace.hasDelete() || m_RealInserts.Count > 0)
        m_Session.flushAll(true, -1);

      getElements();
      IntegerSubSetIterator iter = new IntegerSubSetIterator(m_Elements, this, new ErrorHandler(m_Session, m_Name));
      m_Iterators.Add(iter);
      return iter;
    }

    ///<summary>
    /// Create an element that is a valid member of this set.
    ///</summary>
    public override IElement createElement()
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("createElement");
      return new IntElement(this, false);
    }

    /// <summary>
    /// Loads the elements at most once per data version. An empty set is marked fully retrieved
    /// without asking the engine.
    /// </summary>
    internal override void getElements()
    {
      if (m_ElementsRetrieved)
        return;

      SharedElementArray.DataStatus status = m_Shared.getDataStatus();
      if (status == SharedElementArray.DataStatus.fullyRetrieved)
        return;
      if (status == SharedElementArray.DataStatus.none) {
        /* needed elements */
        internalGetCardinality(); 
        if (m_Card == 0)  {                   /* empty set */
          m_Shared.setDataStatus(SharedElementArray.DataStatus.fullyRetrieved);
        }
        else {
          int requestNr;
          requestNr = m_Shared.prepareRetrieveElements(m_Card);
          if (logger.IsInfoEnabled) {
            logger.InfoFormat("{0}: getSetData(reqnr:{1})", m_Name, requestNr);
          }
          m_Wrapped.getSetData(requestNr);
          // Blocks until the callback fills the shared array, or until the session timeout is
          // reached.
          m_Shared.waitForData(m_Session.Timeout, "set data");
        }
        m_ElementsRetrieved = true;
      }
    }

    ///<summary>
    /// Returns whether the element corresponding with the integer label is in this set.
    ///</summary>
    public override bool contains(int label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("findLabel");
      try {
        // An integer label maps to an element number by a fixed offset. For example, label 0
        // becomes element 1073741822 and label 5 becomes 1073741827. The same offset is used
        // everywhere in these classes.
        return inSet(label + IntegerElementSpace.IE_OFFSET);
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
        // handleException is expected to throw, so this return only satisfies the compiler.
        return false; /*unreachable, but structured*/
      }
    }
    
    
    internal override bool inSet(int elnr)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("inSet");
      
      // inSet may flush buffered changes. checkInSetForWrite below deliberately does not.
      m_ElementSpace.checkFlushNeeded();
      getElements();
      
      // Elements inserted by a parent are stored in m_Elements, while this set's own pending
      // inserts are in m_RealInserts.
      if (m_Elements.Contains(elnr)) // if inserted by a parent, it is stored in Elements
        return true;

      return (m_RealInserts.ContainsKey(elnr));
    }

    // in tree-less situation at other stages we need the same test as inSet, 
    // but not to trigger a flush to the root. this method will however not cause 
    // the parent to be evaluated.
    internal override bool checkInSetForWrite(int elem)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("checkInSetForWrite");
      getElements();
      if (m_Elements.Contains(elem))
        return true;
      return m_RealInserts.ContainsKey(elem);
    }

    internal override int ordToElNr(int ord)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("ordToElNr");

      if (m_ElementSpace.hasDelete() || m_RealInserts.Count > 0)
        m_Session.flushAll(true, -1);

      getElements();
      // Ordinals are 1-based. Anything outside 1..m_Card returns the undefined element number
      // instead of throwing.
      if (ord < 1 || ord > m_Card)
          return BaseElement.ElementNotPresent;

      return m_Elements[ord-1];
    }

    internal override int elnrToOrd()
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("elnrToOrd");

      if (m_ElementSpace.hasDelete() || m_RealInserts.Count > 0)
        m_Session.flushAll(true, -1);

      getElements();
      // The element whose ordinal is wanted is passed through ElementSpace.StackElnr, not as a
      // parameter.
      int nr = m_Elements.IndexOf(ElementSpace.StackElnr);

      if(nr == -1)
        return Element.OrdinalUndefined;
      else
        return nr+1;
    }

    ///<summary>
    /// Remove all elements from this set. Removing a subset also removes the
    /// elements from its parent set.
    ///</summary>
    public override void empty()
    {
      if (tracer.IsInfoEnabled) {
        logger.Info("empty");
      }
      try {
        errorIfReadOnly();

        // Pending inserts are marked true in the parent before the local state is cleared, so the
        // parent keeps them as real inserts.
        int card = internalGetCardinality();
        if (card > 0) {
          // pass on the real inserts to the parent:
          foreach(KeyValuePair<int, bool> kvp in m_RealInserts) {
            if(m_Parent.m_RealInserts.ContainsKey(kvp.Key))
              m_Parent.m_RealInserts[kvp.Key] = true;
          }

          // Clears this set and all child sets locally. The engine-side empty below runs whether
          // or not the set had elements.
          emptyRecursive();
        }

        m_ErrorHandler.safeCall(
          delegate(ref Status status) {
            this.m_Wrapped.empty(ref status);
          }, "empty");

        // Refreshes the data after the engine has applied the empty.
        m_Session.getChangedData();
      }
      catch (InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    internal override void emptyRecursive()
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("emptyRecursive");

      // Descendants are cleared depth first, because a subset can never hold more than its parent.
      m_Shared.prepareEmpty();
      errorIfReadOnly();
      m_Elements.Clear();
      m_RealInserts.Clear();
      resetBufferSizes();
      m_Card = 0;
      foreach(BaseSet child in m_ChildSets)
        child.emptyRecursive();
    }

    internal override int internalAddLabel(int label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("internalAddLabel");

      errorIfReadOnly();
      int elnr = label + IntegerElementSpace.IE_OFFSET;
      addElNr(elnr);
      return elnr;
    }

    ///<summary>
    /// Add a new element to this set.
    ///</summary>
    public override void add(int label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("addLabel");
      try {
        errorIfReadOnly();

        int elnr = label + IntegerElementSpace.IE_OFFSET;
        addElNr(elnr);
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    internal override int internalAddLabel(string label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("internalAddLabel(char)");
      // localError throws, so this return is never reached.
      m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "The set is a subset of integers, use addLabel(int label)!");
      return 0; // not reached
    }
    
    ///<summary>
    /// Not defined: use add(int label)!
    ///</summary>
    public override void add(string label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("addLabel(char)");
      m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "The set is a subset of integers, use addLabel(int label)!");
    }

    ///<summary>
    /// Remove element ELEM from this set.
    ///</summary>
    public override void remove(int label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("deleteLabel");
      try {
        errorIfReadOnly();
        deleteElNr(label + IntegerElementSpace.IE_OFFSET);
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    ///<summary>
    /// Not defined: use deleteLabel(int label)!
    ///</summary>
    public override void remove(string label)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("deleteLabel");
      m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "The set is a subset of integers, use deleteLabel(int label)!");
    }

    ///<summary>
    /// Add a new element to this set. Adding an element to a subset also adds it to all
    /// parent sets. BRAVOZA puts a restriction on all sets to have a maximum number of
    /// dimensions. For subsets this restrictions translates into the number of dimensions
    /// of the root superset of this set.
    ///</summary>
    public override void add(IElement element)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("addElement");
      try {
        errorIfReadOnly();

        if (!(element is IntElement)) {
          m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "This is not an element of Integers.");
        }
        else
          addElNr(((BaseElement)element).ElementNr);
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    private void addElNr(int elnr)
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("addElNr");

      if(!m_ElementSpace.validElNr(elnr))
        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Element does not exist.");

      // make sure the buffers are empty before the actions that follow. This is an optimization:

      m_ElementSpace.checkFlushNeeded();

      // If the element is already present, nothing is added, so a duplicate add does nothing.
      if (checkInSetForWrite(elnr))  /* already in superset */
        return;

      m_ElementSpace.signalInsert();
      // The element number is stored in ElementSpace.StackElnr, where addRealChildElement reads it
      // as it walks up the parents.
      ElementSpace.StackElnr = elnr;

      // Ancestors are updated before this set, so each parent holds the element before its child
      // records it.
      m_Parent.addRealChildElement();

      reserveReal();
      // A value of true marks an insert made on this set itself. Inserts passed up from a child
      // are stored as false.
      m_RealInserts[elnr] = true;
    }

    internal override void addRealChildElement()
    {
      if (tracer.IsDebugEnabled)
        tracer.Debug("addChildElement");
      if (checkInSetForWrite(ElementSpace.StackElnr))  /* already in superset */
        return;

      m_Parent.addRealChildElement();

      reserveReal();
      m_RealInserts[ElementSpace.StackElnr] = false;
    }

    internal override void onChanged(int dataversion = -1)
    {
      if (logger.IsDebugEnabled) {
        logger.DebugFormat("{0}: onChanged", m_Name);
      }
      // -1 is passed to the base whatever dataversion was given.
      base.onChanged(-1);
      m_ElementsRetrieved = false;
      // Resetting both flags forces the next getElements to fetch the data again.
      m_Shared.setDataStatus(SharedElementArray.DataStatus.none);
    }

    ///<summary>
    /// Append the elements to this set. This uses the string label as element names. If an element does 
    /// not exist, it is silently created.
    ///</summary>
    public override void appendLabels(string[] labels)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: appendLabels( String[])",  m_Name);
      m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is a subset of Integers.");
    }

    ///<summary>
    /// Clear this set and add the elements to this set. This uses the string label as element names. If an element does 
    /// not exist, it is silently created.
    ///</summary>
    public override void setLabels(string[] labels)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: setLabels( String[])",  m_Name);
      m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is a subset of Integers.");
    }

    ///<summary>
    /// Append the elements to this set. This method uses the integer label as the element
    /// names of this set of Integer values (these are not the BRAVOZA element numbers!)
    /// If an element does not exist, it is silently created.
    ///</summary>
    public override void appendLabels(int[] labels)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: appendLabels( int[])",  m_Name);
      try {
        setAppendLabels(false, labels);
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    ///<summary>
    /// Clear this set and add the elements to this set. This method uses the integer label as the element
    /// names of this set of Integer values (these are not the BRAVOZA element numbers!)
    /// If an element does not exist, it is silently created.
    ///</summary>
    public override void setLabels(int[] labels)
    {
      if (tracer.IsDebugEnabled)
        tracer.DebugFormat("{0}: setLabels( int[])",  m_Name);
      try {
        setAppendLabels(true, labels);
      }
      catch(InternalException e) {
        m_ErrorHandler.handleException(e);
      }
    }

    private void setAppendLabels(bool clearFirst, int[] labels)
    {
      errorIfReadOnly();
      if (clearFirst) {
        emptyRecursive();
      }
      // Pending buffered changes across the session are pushed before the bulk insert, so ordering
      // is kept.
      m_Session.flibAll();
      try {
        // Each label is sent as one 4-byte integer. A MaxTransmitSize of 4000 gives blocks of up
        // to 1000 labels.
        int maxelems = m_Session.m_Config.MaxTransmitSize / 4;
        int psize = labels.Length;
        int off = 0;
        // With an empty array the loop never runs, but a later waitForFlushes and refresh still
        // happen.
        while(psize > 0) {
          int blocksize = Math.Min(psize, maxelems);
          int[] elNrs = new int[blocksize];
          psize -= blocksize;
          for (int i=0; i<blocksize; i++)
            elNrs[i] = labels[off + i] + IntegerElementSpace.IE_OFFSET;
          off += blocksize;

          m_Session.increaseActiveFlushCount();
          m_Wrapped.flushInserts(m_Session.getCurrentRequestNr(), elNrs,
              clearFirst);
          // Only the first block carries the clear flag. Later blocks must append, or they would
          // wipe out the earlier ones.
          clearFirst = false;
        }
        m_Session.waitForFlushes();
        m_Session.getChangedData();
      }
      catch(Session.FlushException)  {
        m_Session.handleFlushErrors();
      }
    }

    /// Get the element number of an element <i>if</i> present in the current data loaded. If not
    /// present, then return ElementUndefined.
    ///
    public int getElNrDataLoaded(int label)
    {
      int elnr = label + IntegerElementSpace.IE_OFFSET;
      // Only checks the data already loaded. It never fetches from the engine.
      if (m_Elements.Contains(elnr))
        return elnr;
      // Same value that ordToElNr returns for an undefined element.
      return BaseElement.ElementNotPresent;
    }

    /// Data has just been retrieved.
    ///
    public override void dataAvailable()
    {
      getElements();
    }
  }
}
