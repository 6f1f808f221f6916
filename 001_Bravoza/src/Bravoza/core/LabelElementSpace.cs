/*
 * Represents an element space whose elements are identified by text labels: received labels are
 * indexed by non-negative element numbers, while labels created locally get negative temporary
 * numbers until the server assigns real ones. Label data is requested through the wrapped element
 * space and arrives asynchronously in the shared LabelElementSpaceData, and lookups block on it
 * once via internalGetLabels. New labels are collected in two parallel lists and sent with
 * sendNewLabels. The returned numbers are applied by renumber, which rewrites every registered set
 * and clears the lists. Buffer space for pending labels is reserved from the session in doubling
 * steps, and the unused part is returned when the labels are sent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
namespace Bravoza.core
{
  internal sealed class LabelElementSpace
    : ElementSpace
  {
    /// <summary>
    /// Initial growth step, in labels, for reserving pending-label buffer space; it doubles after
    /// each reservation and is restored whenever the pending lists are cleared.
    /// </summary>
    internal const int START_STEP = 8;
    // 30 + sizeof( int )         (for the alloccated temporary element)
    // 2 bytes                    (for : and \0 )
    internal const int SINGLE_SIZE = 30 + sizeof(int) + 2;
    
    /// <summary>
    /// Supplied later through setCallBack; dtor calls deactivate on it, so setCallBack must have
    /// been called before dtor.
    /// </summary>
    private LabelElementSpaceCallBack m_CallBack = null;
    /// <summary>
    /// Shared with the callback thread; it holds the received labels, the label-to-number map and
    /// the request number that filters stale replies.
    /// </summary>
    internal LabelElementSpaceData m_Shared = null;
    
    private rapi4net.RAPI.IElementSpace m_Wrapped = null;
    
    /// <summary>
    /// Number of pending labels for which session buffer space is reserved; it grows by whole steps
    /// and is trimmed to the actual count by realizeLabels.
    /// </summary>
    private int m_reservedSize = 0;
    /// <summary>
    /// Count of received labels, set by the shared data when a reply arrives; valid non-negative
    /// element numbers lie in 0 to m_nrLabels-1.
    /// </summary>
    internal int m_nrLabels = 0;
    private bool m_LabelsRetrieved = false;
    private int m_LastStepSize = START_STEP;
    /// <summary>
    /// Pending labels and their temporary numbers are kept in parallel, so the label at index i
    /// owns the number at index i; renumber relies on this order matching the server's reply.
    /// </summary>
    private List<string> m_NewElementNames = new List<string>();
    private List<int> m_TemporaryElementNumbers = new List<int>();
    
    private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
    private static readonly ILog tracer = LogManager.GetLogger( "trace." + MethodBase.GetCurrentMethod().DeclaringType );
    
    internal LabelElementSpace( LabelElementSpaceData lesd, Session session, string name )
      : base( session, name )
    {
    	if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: ctor", name );
        // Linking the shared data back to this space lets it update m_nrLabels and call renumber.
        m_Shared = lesd;
        m_Shared.setElementSpace( this );
    }
    
    internal void init( rapi4net.RAPI.IElementSpace elementSpace )
    {
    	if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: init()", m_Name );
        m_Wrapped = elementSpace;
        // The handled flag is cleared before the request so waitForData blocks until the reply for
        // newReqNr arrives; replies that carry another number are ignored by the shared data.
        m_Shared.m_bRequestHandled = false;
        int newReqNr = m_Shared.getRequestNr();

        m_Wrapped.getLabels( newReqNr );
    }

    internal override void dtor()
    {
    	if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: dtor", m_Name );
        m_CallBack.deactivate();
        m_Shared.dtor();
        m_Shared = null;
        m_CallBack = null;
        m_Wrapped = null;
        m_NewElementNames = null;
        m_TemporaryElementNumbers = null;
        base.dtor();
    }

    internal void setCallBack( LabelElementSpaceCallBack cb )
    {
      m_CallBack = cb;
    }
    
    internal override string getLabel( int elnr )
    {
      // Non-negative numbers index the received labels; negative numbers are searched among
      // pending temporary numbers; anything else yields an empty string.
      internalGetLabels();
      if( elnr >= 0 && elnr < m_nrLabels )
        return m_Shared.m_arrayLabels[ elnr ];
      
      if( elnr < 0 )
      {
        for( int i = m_TemporaryElementNumbers.Count, ii = 0; ii < i; ii++ )
          if( m_TemporaryElementNumbers[ ii ] == elnr )
          {
            return m_NewElementNames[ ii ];
          }
      }
      return "";
    }
    
    private void internalGetLabels()
    {
      // Blocks at most once per request, up to the session timeout; onChanged clears the flag so
      // the next lookup waits for the fresh labels.
      if ( !m_LabelsRetrieved )
      {
        m_Shared.waitForData( m_Session.Timeout, "labels" );
        m_LabelsRetrieved = true;
      }
    }

    internal override int getElement( string label )
    {
      internalGetLabels();
      int r = m_Shared.getElement( label );
      if( r != BaseElement.ElementNotPresent )
        return r;
      
      // Pending labels are compared case-insensitively under the invariant culture, and a match
      // returns its temporary, negative number.
      int i = m_NewElementNames.FindIndex( delegate( string s ) { return s.Equals( label, StringComparison.InvariantCultureIgnoreCase ); } );
      if( i >= 0 )
        return m_TemporaryElementNumbers[ i ];
      
      return BaseElement.ElementNotPresent;
    }
    
    internal override bool validElNr( int elnr )
    {
      internalGetLabels();
      // Blank entries, whether holes in the received list or deactivated elements, count as
      // invalid.
      if( elnr >= 0 )
        return elnr < m_nrLabels && m_Shared.m_arrayLabels[ elnr ].Length > 0;
      else if( elnr < 0 )
        return m_TemporaryElementNumbers.Contains( elnr );
      return false;
    }

    internal override void resetError()
    {
      m_Shared.resetError();
    }
    
    internal override void onChanged()
    {
      if ( tracer.IsDebugEnabled )
          tracer.DebugFormat( "{0}: onChanged()", m_Name );
      m_LabelsRetrieved = false;
      // reset bumps the request number, so replies still in flight for the old request are
      // discarded, and it clears the received labels before they are requested again.
      int reqNr = m_Shared.reset();
      if ( logger.IsInfoEnabled )
        logger.InfoFormat( "{0}: wrapped.getLabels(reqnr:{1})", m_Name, reqNr );
      m_Wrapped.getLabels( reqNr );
    }

    internal override bool isInteger()
    {
      return false;
    }
    
    internal override void realizeLabels( int requestNr )
    {
      if( m_NewElementNames.Count == 0 )
        return;
      if ( logger.IsDebugEnabled )
        logger.DebugFormat( "{0}: realizeLabels", m_Name );
      // For example, with 8+16 = 24 labels reserved and 20 pending, 4 * SINGLE_SIZE = 144 bytes go
      // back to the session and the reservation shrinks to 20.
      int unused = m_reservedSize - m_NewElementNames.Count;
      m_TemporaryElementNumbers.Capacity = m_NewElementNames.Count;
      m_Session.returnBufferSize ( unused * SINGLE_SIZE );
      m_reservedSize = m_NewElementNames.Count;
      // The server answers through newElementNumbers, which calls renumber with the same request
      // number.
      m_Wrapped.sendNewLabels( requestNr, m_NewElementNames.ToArray() );
    }
    
    internal int ordToElNr( int ord )
    {
      // Ordinals are 1-based, so anything below 1 has no element.
      if ( ord < 1 ) return BaseElement.ElementNotPresent;
      // Pending inserts or deletes are flushed first so the ordinals reflect them.
      if ( m_ActiveDeletes || m_ActiveInserts )
      {
        m_Session.flushAll( true /* always reset */, -1 );
      }
      internalGetLabels();
      return m_Shared.ordToElNr( ord );
    }
    
    internal int elNrToOrd()
    {
      if ( m_ActiveDeletes || m_ActiveInserts )
      {
        m_Session.flushAll( true /* always reset */, -1 );
      }
      // Works on the current StackElnr and returns -1 when it is not a valid element.
      if( !validElNr( StackElnr ) )
        return -1;
      return m_Shared.elNrToOrd( StackElnr );
    }
    
    internal void renumber( int requestNr, int[] nrs )
    {
      if ( tracer.IsDebugEnabled )
        tracer.DebugFormat( "{0}: renumber", m_Name );
      // nrs[i] is the real number for the i-th pending label.
      int count = nrs.Length;
      int[] renumberArray = m_Session.getRenumberArray( requestNr );
      // Without a renumber array for this request nothing changes and the pending labels are kept.
      if( renumberArray != null)
      {
        for ( int i = 0; i < count; i++ )
        {
          int el = m_TemporaryElementNumbers[ i ];
          // The array is indexed by the negated temporary number, so temporary -3 mapped to 17
          // sets renumberArray[3] = 17.
          renumberArray[ -el ] = nrs[ i ];
        }
        // Every registered set is cast to a label set and rewrites its temporary numbers from the
        // array.
        foreach ( BaseSet x in m_Sets )
        {
          ((BaseLabelSet) x ).renumber ( renumberArray );
        }
        // Once the numbers are real, the pending state and the reservation sizing start over.
        m_NewElementNames.Clear();
        m_TemporaryElementNumbers.Clear();
        m_LastStepSize = START_STEP;
        m_reservedSize = 0;
        m_Session.renumbered( requestNr, count );
      }
    }
    
    /// <summary>
    /// Returns true only when a new temporary element was created; in every case the resulting
    /// element number is left in StackElnr.
    /// </summary>
    internal override bool obtainElement( string label )
    {
      if( "".Equals( label ) )
      {
        m_Shared.localError( BravozaMessageCode.AM_InvalidUse, "Empty string is not a valid label." );
        throw new InternalException();  // This is to not to have to require parentset.insertElement to return.
      }

      internalGetLabels();
      int r = m_Shared.getElement( label );
      if( r != BaseElement.ElementNotPresent )
      {
        StackElnr = r;
        return false;
      }
      
      int i = m_NewElementNames.FindIndex( delegate( string s ) { return s.Equals( label, StringComparison.InvariantCultureIgnoreCase ); } );
      if( i >= 0 )
      {
        StackElnr = m_TemporaryElementNumbers[ i ];
        return false;
      }
      StackElnr = newElement( label );
      return true;
    }
    
    private int newElement ( string newlabel )
    {
      if ( tracer.IsDebugEnabled )
        tracer.DebugFormat( "{0}: newElement({1})", m_Name, newlabel );
      // Grows the reservation when the pending labels fill it. The first attempt passes the
      // current usage and the step size, the second only the step size. Steps go 8, 16, 32, so the
      // reservation goes 8, 24, 56 labels.
      if ( m_NewElementNames.Count >= m_reservedSize )
      {
        if ( logger.IsDebugEnabled )
          logger.DebugFormat( "{0}: reserve memory", m_Name );
        // beware, int * int
        if ( !m_Session.reserveBuffer( SINGLE_SIZE * m_NewElementNames.Count, SINGLE_SIZE * m_LastStepSize ) )
        {
          if ( logger.IsDebugEnabled )
            logger.DebugFormat( "{0}: reserve memory", m_Name );
          m_Session.reserveBuffer( SINGLE_SIZE * m_LastStepSize );
        }
        m_reservedSize += m_LastStepSize;
        m_NewElementNames.Add( newlabel );
        m_LastStepSize <<= 1;
      }
      else
        m_NewElementNames.Add( newlabel );
      // Temporary numbers come from the session; getLabel, validElNr and renumber treat them as
      // negative.
      int n = m_Session.temporaryElementNr();
      m_TemporaryElementNumbers.Add( n );
      return n;
    }
    
    internal override void clearBuffers ()
    {
      base.clearBuffers ();
      // Pending labels are dropped without being sent, and the reservation sizing starts over.
      m_NewElementNames.Clear();
      m_TemporaryElementNumbers.Clear();
      m_reservedSize = 0;
      m_LastStepSize = START_STEP;
    }
    
    internal void deactivateElement( int deletion )
    {
      // The labels must have arrived before an element can be blanked.
      internalGetLabels();
      m_Shared.deactivateElement( deletion );
    }
    
    internal override bool rootSetDeleted( int elnr )
    {
      return m_LabelRootSet.isDeleted( elnr );
    }
    
    /// <summary>
    /// Adds labels to the set in batches; before each label the batch is checked against
    /// MaxTransmitSize for inserts and for new labels, and against MaxBufferSize for their sum.
    /// </summary>
    internal void setLabels( BaseLabelSet set, bool clearFirst, string[] Labels )
    {
      int maxSize = m_Session.getConfig().MaxBufferSize;
      int maxTransmitSize = m_Session.getConfig().MaxTransmitSize;
      
      try
      {
        int iLabels = 0;
        while( iLabels < Labels.Length )
        {
          int newelementsSize = 0;  // size of the labels of the new elements
          int insertsSize = 0;      // size of the inserts of the new and old elements
          internalGetLabels();
          // Each label costs 4 insert bytes, and a new label another SINGLE_SIZE; with
          // MaxTransmitSize 400, a batch of new labels ends after the 12th, since 11 * 36 = 396 is
          // still below the limit.
          while ( ( insertsSize < maxTransmitSize ) && ( newelementsSize < maxTransmitSize ) && ( newelementsSize + insertsSize < maxSize ) )
          {
            if ( iLabels == Labels.Length ) break;
            string label = Labels[ iLabels++ ];
            if( label == "" )
            {
              m_Shared.localError( BravozaMessageCode.AM_InvalidUse, "Empty string is not a valid label." );
              return; // returning an error from deleteAll has no meaning to the user
            }
            int elnr;
            try
            {
              elnr = m_Shared.getElement( label );
            }
            catch (InternalException)
            {
              return;
            }
            if( elnr != BaseElement.ElementNotPresent )
            {
            	//insert element without overriding, (use add)
              set.m_RealInserts.Add( elnr, true );
              insertsSize += 4;
            }
            else
            {
              // An unknown label gets a temporary number and goes to the set's temporary inserts,
              // to be replaced once the server numbers it.
              m_NewElementNames.Add( label );
              elnr = m_Session.temporaryElementNr();
              m_TemporaryElementNumbers.Add( elnr );
              set.m_TempInserts.Add( elnr, true );
              insertsSize += 4;
              newelementsSize += SINGLE_SIZE;
            }
          }
          
          // Earlier flushes finish before the new labels of this batch are sent, and the realized
          // labels are awaited before the inserts are flushed.
          m_Session.waitForFlushes();
          if( m_NewElementNames.Count > 0 )
          {
            string[] NewElements = m_NewElementNames.ToArray();
            m_Session.prepareRenumberArray();
            m_Wrapped.sendNewLabels( m_Session.getCurrentRequestNr(), NewElements );
            m_Session.waitForRealizeLabels();
          }
          set.flushInserts( m_Session.getCurrentRequestNr(), clearFirst );
          // Only the first batch may clear the set.
          clearFirst = false;
        }
        m_Session.waitForFlushes();
      }
      catch ( Session.FlushException )
      {
        // Flush failures from any batch are handed to the session.
        m_Session.handleFlushErrors();
      }
    }
  }
}
