/*
 * Implements the root set of a label element space. Its members are the received labels that are
 * non-blank and not deleted, plus temporary inserts with negative numbers. init registers the set
 * with its element space and reads the read-only flag, and iterators first flush pending changes
 * and wait for the labels. Deletions go into a list whose buffer space grows in doubling steps,
 * and they also blank the label in the element space. Emptying clears the pending inserts and
 * child sets before the wrapped data is emptied.
 */
using System;
using System.Reflection;
using log4net;
using rapi4net.RAPI;
using armi4net;
using System.Threading;

namespace Bravoza.core
{
  sealed internal class LabelRootSet
    : BaseLabelSet
  {
    internal LabelRootSet( rapi4net.RAPI.IData wrappedData, Session session, string szName )
      : base( wrappedData, session, szName )
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: ctor", m_Name );
    }
    
    internal override void dtor()
    {
    	if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: dtor", m_Name );
    	m_SetCallBack.deactivate();
    	m_SetCallBack = null;
    }
    
    private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
    private static readonly ILog tracer = LogManager.GetLogger( "trace." + MethodBase.GetCurrentMethod().DeclaringType );
    
    internal override void init()
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: init()", m_Name );
      // The callback shares m_Shared, so flush completions reach this set's shared array.
      m_SetCallBack = new LabelRootSetCallBack( m_Shared );
      m_Session.Core.activate( m_SetCallBack );
      if ( logger.IsDebugEnabled )
        logger.DebugFormat( "{0}: initSetData()", m_Name );
      SetDataInfo info = null;
      try
      {
        // initSetData runs through the error handler; an InternalException from it or from
        // registration closes the set and is rethrown.
        m_Session.m_ErrorHandler.safeCall( delegate( ref Status status ) { info = m_Wrapped.initSetData( m_SetCallBack, ref status ); }, "initSet" );
        m_ElementSpace = m_Session.getCreateElementSpace( m_Name );
        m_ElementSpace.registerSet( this );
        m_ReadOnly = info.ReadOnly;
      }
      catch ( InternalException e )
      {
        internalClose();
        throw e;
      }
    }
    
    internal override BaseSetIterator internalCreateIterator()
    {
      if ( logger.IsDebugEnabled )
        logger.DebugFormat( "{0}: createIterator()", m_Name );
      // Pending deletes or inserts are flushed first so that the iterator and the cardinality
      // include them.
      if ( m_ElementSpace.hasDelete () || m_TempInserts.Count > 0 || m_RealInserts.Count > 0 )
      {
        m_Session.flushAll( true /* always reset */, -1 );
      }
      internalGetCardinality();
      getElements();
      LabelRootSetIterator iter = new LabelRootSetIterator( labelSpace.m_Shared.m_Holes, m_Card, this );
      m_Iterators.Add( iter );
      return iter;
    }
    
    internal override void getElements()
    {
      // Blocks until the label request completes or the session timeout passes.
      labelSpace.m_Shared.waitForData( m_Session.Timeout, "labels" );
    }
    
    internal override bool inSet( int elnr )
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: inSet({1})", m_Name, elnr );
      // Deletion is checked first, so a deleted element is out even if its label is still valid.
      if ( isDeleted( elnr ) )
        return false;
      if ( elnr < 0 )
      {
        // Temporary members are exactly the entries in this set's temporary inserts.
        return m_TempInserts.ContainsKey( elnr );
      }
      return m_ElementSpace.validElNr( elnr );
    }
    
    public override IElement createElement()
    {
    	if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: createElement()", m_Name );
      return new Element( this, false );
    }
    
    internal override void addRealElement()
    {
      // should never be called
    }
    
    internal override void addTempElement()
    {
      // The stored element is recorded with the value true, then temporary space is reserved.
      m_TempInserts.Add( getStoredElement(), true );
      reserveTemp() ;
    }
    
    internal override void addNewElement()
    {
      addTempElement();
    }
    
    internal override void addRealChildElement()
    {
      // should never be called, will only be used when setting a child root set
    }
    
    internal override void addTempChildElement()
    {
      // The entry is written with false only when reserveTemp returns false, and it overwrites any
      // existing entry for the stored element.
      if ( !reserveTemp() )
      {
        if( m_TempInserts.ContainsKey( getStoredElement() ) )
          m_TempInserts[ getStoredElement() ] = false;
        else
          m_TempInserts.Add( getStoredElement(), false );
      }
    }
    
    internal override void addNewChildElement()
    {
      if ( !reserveTemp() )
      {
        if( m_TempInserts.ContainsKey( getStoredElement() ) )
          m_TempInserts[ getStoredElement() ] = false;
        else
          m_TempInserts.Add( getStoredElement(), false );
      }
    }
    
    internal override int ordToElNr( int ord )
    {
      return labelSpace.ordToElNr( ord );
    }
    
    internal override int elnrToOrd()
    {
      return labelSpace.elNrToOrd();
    }
    
    internal bool isDeleted( int elnr )
    {
      if( m_MyDeleteElements.Contains( elnr ) )
        return true;
      return false;
    }
    
    internal override bool checkInSetForWrite( int elem )
    {
      return inSet( elem );
    }
    
    public override void empty()
    {
      try
      {
        errorIfReadOnly ();
        internalGetCardinality ();
        // Nothing is sent when the set is already empty; otherwise local inserts and child sets
        // are cleared, the wrapped set is emptied and the changed data is fetched.
        if ( m_Card > 0 )
        {
          m_Shared.prepareEmpty();
          m_TempInserts.Clear();
          m_RealInserts.Clear ();
          foreach ( BaseSet x in m_ChildSets )
          {
            x.emptyRecursive ();
          }
          if ( logger.IsInfoEnabled )
            logger.InfoFormat("{0}: wrapped.empty()", m_Name);
          m_ErrorHandler.safeCall( delegate( ref Status status ) { m_Wrapped.empty( ref status ); }, "empty" );
          m_Session.getChangedData();
        }
      }
      catch( InternalException e )
      {
        // Errors go to the handler instead of propagating to the caller.
        m_ErrorHandler.handleException( e );
      }
    }

    internal override void emptyRecursive()
    {
      // Used for child sets: it clears local state like empty, but sends nothing itself and lets
      // InternalException propagate.
      errorIfReadOnly ();
      internalGetCardinality ();
      if ( m_Card > 0 )
      {
        m_Shared.prepareEmpty();
        m_TempInserts.Clear();
        m_RealInserts.Clear ();
        foreach ( BaseSet x in m_ChildSets )
        {
          x.emptyRecursive ();
        }
      }
    }
    
    internal override void deleteElNr ( int elnr )
    {
      if ( !checkInSetForWrite ( elnr ) )
        return ;
      setStoredElement ( elnr );
      // A temporary element is flushed first, and the element is read back from the stored slot
      // afterwards rather than reusing the negative number.
      if ( elnr < 0 )
      {
        m_Session.flushAll ( true /* always reset */, -1 );
        elnr = getStoredElement();
      }
      // When the delete list is full, the step doubles and that many ints are reserved: a step of
      // 8 becomes 16 and 64 bytes are requested. The list capacity and the reserved count then
      // grow by the same step.
      if ( m_MyDeleteElements.Count >= m_reservedDelete )
      {
        m_lastStepDel <<= 1;
        // bytes = laststep * sizeof( int )
        if ( !m_Session.reserveBuffer ( m_lastStepDel << 2 ) )
        {
          m_Session.reserveBuffer ( m_lastStepDel << 2 );
        }
        m_MyDeleteElements.Capacity = m_MyDeleteElements.Count + m_lastStepDel;
        m_reservedDelete += m_lastStepDel;
        m_ElementSpace.signalDelete ();
      }
      m_MyDeleteElements.Add ( getStoredElement () );
      ((LabelElementSpace) m_ElementSpace ).deactivateElement ( elnr );
    }

    /// <summary>
    /// Looks up received labels only, without waiting for them to arrive.
    /// </summary>
    public override int getElNrDataLoaded( string label )
    {
      return labelSpace.m_Shared.getElement( label );
    }
    
    public override void dataAvailable()
    {
      getElements();
    }
  }
}
