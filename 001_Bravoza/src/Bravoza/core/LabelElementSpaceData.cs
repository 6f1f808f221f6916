/*
 * Holds the labels of one label element space as they arrive from callbacks, and lets other
 * threads wait for them. Each request has a number: replies for any other number are dropped, and
 * reset, dtor and timeouts bump the number to void replies still in flight. Batches fill an array
 * at their offsets and record empty labels as holes. When all labels have arrived, a
 * case-insensitive map from label to element number is built and the waiters are signalled. The
 * sorted holes also drive conversion between 1-based ordinals and element numbers, with a fast
 * path when all holes sit at the start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using rapi4net.RAPI;
using armi4net;

namespace Bravoza.core
{
  internal sealed class LabelElementSpaceData
    : GeneralDataReciever
  {
    /// <summary>
    /// Marks the fast offset path as off; it differs from -1, which is the offset when there are no
    /// holes.
    /// </summary>
    const int NO_OFFSET = -5;
    
    /// <summary>
    /// Indexed by element number; empty strings mark holes or deactivated elements.
    /// </summary>
    internal string[] m_arrayLabels = null;
    
    /// <summary>
    /// Element numbers whose label arrived empty; they are sorted once the request completes, and
    /// the ordinal methods depend on that order.
    /// </summary>
    internal List<int> m_Holes = new List<int>();
    
    private LabelElementSpace m_ElementSpace = null;
    private Dictionary<string, int> m_LabelToElement = new Dictionary<string, int>( StringComparer.CurrentCultureIgnoreCase );
    private int m_OrdOffset = NO_OFFSET;
    
    private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
    private static readonly ILog tracer = LogManager.GetLogger( "trace." + MethodBase.GetCurrentMethod().DeclaringType );

    /// <summary>
    /// Read by waitForData through dataReceived; cleared before each new request.
    /// </summary>
    internal bool m_bRequestHandled = false;
    override internal bool dataReceived()
    {
      return m_bRequestHandled;
    }
    private int m_requestNumber = 0;
    
    /// <summary>
    /// Labels counted so far for the current request, summed across batches.
    /// </summary>
    private int m_LabelsReceived;
    
    public LabelElementSpaceData( Session session )
      : base( session, "" )
    {
    }
    
    internal void setElementSpace( LabelElementSpace elspace )
    {
      m_ElementSpace = elspace;
      m_Name = m_ElementSpace.m_Name;
    }
    
    internal override void dtor()
    {
    	if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: dtor", m_Name );
      	dolock();
        try
        {
          // Under the lock, the request is marked handled and its number bumped, so waiting
          // threads wake and late replies are dropped.
          m_bRequestHandled = true;
          ++m_requestNumber;
          m_Condition.SignalAll();
          m_ElementSpace = null;
          m_arrayLabels = null;
          m_LabelToElement = null;
          m_Holes = null;
        }
        finally
        {
          doUnlock();
        }
        base.dtor();
    }
    
    internal int getRequestNr()
    {
      int res = 0;
      dolock();
      try
      {
      	res = m_requestNumber;
      }
      finally
      {
        doUnlock();
      }
      return res;
    }
 
    internal void newElementNumbers( int requestNr, int[] nrs, rapi4net.RAPI.Status status )
    {
      if( logger.IsInfoEnabled )
        logger.InfoFormat("{0}: newElementNumbers( reqnr:{1})", m_Name, requestNr);
      dolock();
      try
      {
        // Replies that arrive after dtor or are rejected by the session are ignored; renumber runs
        // while this lock is held.
        if ( m_ElementSpace == null ) return ;
        
        if ( !m_ElementSpace.m_Session.callbackOK ( requestNr, status ) ) return ;

        m_ElementSpace.renumber( requestNr, nrs );
      }
      finally
      {
        doUnlock();
      }
    }
    
    internal void onElementNames( int requestNr, int totalLength, int offset, string[] names, rapi4net.RAPI.Status status )
    {
      if ( logger.IsDebugEnabled )
        logger.DebugFormat( "{0}: onElementNames (reqNr:{1}, totalLength:{2} offset:{3})", m_Name, requestNr, totalLength, offset );
      dolock();
      try
      {
        // Only replies for the current request are used.
        if( requestNr != m_requestNumber )
          return ;
        // On a failed status the request is voided and the waiters are released without labels.
        if( !setStatus_nolock( status ) )
        {
          m_requestNumber ++;
          signalRequestCompleted() ;
          return;
        }
        // The array is created on the first batch, or recreated when the total length changes, and
        // totalLength also becomes the space's label count.
        if( m_arrayLabels == null || m_arrayLabels.Length != totalLength )
        {
          m_ElementSpace.m_nrLabels = totalLength;
          m_arrayLabels = new string[ totalLength ];
        }
        for( int i = 0; i < names.Length; i++ )
        {
          int n = offset + i;
          m_arrayLabels[ n ] = names[ i ];
          if( "".Equals( names[ i ] ) )
            m_Holes.Add( n );
        }
        
        // Completion is judged by count, so batches may arrive in any order as long as their sizes
        // add up.
        m_LabelsReceived += names.Length;
        if( m_arrayLabels.Length == m_LabelsReceived )
        {
          // compute map, signal end of req
          constructMap();
          signalRequestCompleted();
        }
      }
      finally
      {
        doUnlock();
      }
    }
    
    internal int ordToElNr( int ord )
    {
      // Fast path: all k holes are elements 0 to k-1, so the offset is k-1. With holes {0,1},
      // ordinal 1 is element 2; with no holes the offset is -1, so ordinal 1 is element 0.
      if( m_OrdOffset != NO_OFFSET )
      {
        int nr = ord + m_OrdOffset;
        if( nr >= m_arrayLabels.Length )
          return BaseElement.ElementNotPresent;
        return nr;
      }
      // Otherwise holes are skipped in ascending order: with holes {1,3}, ordinal 2 passes hole 1
      // and stops at hole 3, since 3 >= 2+1, giving element 2.
      int holeCount = 0;
      foreach( int h in m_Holes )
      {
        if( h >= ord + holeCount )
          break;
        holeCount ++;
      }
      if( ord + holeCount > m_arrayLabels.Length )
        return BaseElement.ElementNotPresent;
      return ord + holeCount - 1;
    }
    
    internal int elNrToOrd( int elnr )
    {
      if( m_OrdOffset != NO_OFFSET )
        return elnr - m_OrdOffset;
      // For an element that is not a hole, the complement of the search result is the count of
      // smaller holes; with holes {1,3}, element 2 has 1 hole below it and maps to ordinal 2.
      int index = m_Holes.BinarySearch( elnr );
      int holesBelow = ~index;
      return elnr + 1 - holesBelow;
    }

    internal int reset()
    {
      if ( tracer.IsDebugEnabled )
        tracer.DebugFormat( "{0}: reset", m_Name );
      int ret = -1;
      dolock();
      try
      {
        // Voids earlier replies and clears all received state; the returned number must go with
        // the next getLabels call.
        ++m_requestNumber;
        
        m_arrayLabels = null;
        m_LabelToElement.Clear();
        m_bRequestHandled = false;
        
        m_LabelsReceived = 0;
        m_Holes.Clear();
        ret = m_requestNumber;
      }
      finally
      {
        doUnlock();
      }
      return ret;
    }
    
    private void constructMap()
    {
      if ( tracer.IsDebugEnabled )
        tracer.DebugFormat( "{0}: constructMap )", m_Name );
      for( int i = m_arrayLabels.Length, ii = 0; ii < i; ii ++ )
      {
        string s = m_arrayLabels[ ii ];
        if( !"".Equals( s ) )
        {
          // Two labels that differ only in case under the current culture map to the first of them.
          if( !m_LabelToElement.ContainsKey( s ) )
            m_LabelToElement.Add( s, ii );
        }
      }
    }
    
    internal int getElement( string label )
    {
      int ret;
      // The map is filled only after all labels arrive, and pending labels are not in it, so these
      // give ElementNotPresent.
      if( !m_LabelToElement.TryGetValue( label, out ret ) )
        return BaseElement.ElementNotPresent;
      return ret;
    }
    
    internal override void onTimeOut ()
    {
      // A timed-out request is voided so that a late reply is not taken as current.
      ++m_requestNumber;
    }
    
    private bool signalRequestCompleted()
    {
      if ( tracer.IsDebugEnabled )
        tracer.DebugFormat( "{0}: signalRequestCompleted", m_Name );
      // Sorting lets the check below see whether the holes are exactly 0 to count-1: when the
      // largest of count holes equals count-1, the offset path is kept.
      m_Holes.Sort();
      m_OrdOffset = m_Holes.Count - 1;
      if( m_OrdOffset >= 0 && m_Holes[ m_OrdOffset ] != m_OrdOffset )
        m_OrdOffset = NO_OFFSET;
      m_bRequestHandled = true;
      m_Condition.SignalAll();
      return true;
    }
    
    internal void deactivateElement( int elnr )
    {
      dolock();
      try
      {
        // Negative temporary numbers, out-of-range numbers and a missing label array are ignored.
        if( m_arrayLabels == null || elnr >= m_arrayLabels.Length || elnr < 0 )
          return ;
        
        string label = m_arrayLabels[ elnr ];
        // Removing the map entry and blanking the label makes getElement miss the element and
        // validElNr reject it; it is not added to m_Holes.
        m_LabelToElement.Remove( label );
        m_arrayLabels[ elnr ] = "";
      }
      finally
      {
        doUnlock();
      }
    }
  }
}
