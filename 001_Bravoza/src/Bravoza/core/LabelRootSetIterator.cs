using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace Bravoza.core
{
  /// <summary>
  /// Walks element numbers in order, skipping the holes, up to cardinality + hole count.
  /// </summary>
  sealed internal class LabelRootSetIterator
    : BaseSetIterator
  {
    private List<int> m_MissingElements;
    private int m_EndElement;
    private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
    private static readonly ILog tracer = LogManager.GetLogger( "trace." + MethodBase.GetCurrentMethod().DeclaringType );

    internal LabelRootSetIterator( List<int> missingElements, int card, LabelRootSet parent )
      : base( parent, new ErrorHandler( parent.Session, parent.m_Name ) )
    {
      m_MissingElements = missingElements;
      m_Element = new Element ( parent, true );
      m_ElementWrapper = new ConstElement( m_Parent.Session, m_Element );
      // This is necessary, since the holes are the elements NOT in the set.
      // So the (max) element in this iterator equals the cardinality of the set + the size of the holes.
      m_EndElement = m_MissingElements.Count + card;
    }

    internal override void dtor()
    {
      m_MissingElements = null;
      base.dtor();
    }

    override public void reset()
    {
      if( logger.IsDebugEnabled )
        logger.DebugFormat( "{0}: reset()", m_Parent.m_Name );
      try
      {
        if ( ((LabelRootSet) m_Parent).m_ElementSpace.hasDelete () || ((BaseLabelSet)m_Parent).m_TempInserts.Count > 0 || ((LabelRootSet) m_Parent).m_RealInserts.Count > 0 )
        {
          m_Parent.Session.flushAll ( true /* always reset */, -1 );
        }
        m_Parent.getElements();
        // The holes list is fetched again because a reload may have replaced it.
        m_MissingElements = ((LabelRootSet)m_Parent).labelSpace.m_Shared.m_Holes;
        int card = m_Parent.internalGetCardinality();
        m_EndElement = m_MissingElements.Count + card;
        setRunning();
        m_CurrentPosition = -1;
      }
      catch( InternalException e)
      {
        m_ErrorHandler.handleException( e );
      }
    }

    public override sealed bool next()
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: next()", m_Parent.m_Name );
      try
      {
        if ( m_ItStat == IteratorStatus.OutofDate )
          m_ErrorHandler.localError( BravozaMessageCode.AM_Runtime, "Iterator out of date." );
        if ( m_ItStat == IteratorStatus.AtEnd )
          m_ErrorHandler.localError( BravozaMessageCode.AM_InvalidUse, "Iterator already at end!" );
        m_CurrentPosition ++;

      
        bool res = skipMissingElements();
        if ( !res )
        {
          m_ItStat = IteratorStatus.AtEnd;
        }
        return res;
      }
      catch( InternalException e)
      {
        m_ErrorHandler.handleException( e );
        return false;
      }
    }

    bool searchElNr()
    {
      int card = m_Parent.Cardinality;
      if( card < 0 )
        return false;
      m_EndElement = m_MissingElements.Count + card;
      bool res = skipMissingElements();

      if( !res )
      {
        m_ItStat = IteratorStatus.AtEnd;
        return false;
      }
      m_ItStat = IteratorStatus.Running;
      return res;
    }
    
    bool skipMissingElements()
    {
      // Contains is a linear search, so each step costs the number of holes.
      while( m_MissingElements.Contains( m_CurrentPosition ) )
      {
        m_CurrentPosition ++;
      }
      return m_CurrentPosition < m_EndElement;
    }

    /// <summary>
    /// Positions at the given element or the next one after it that is not a hole.
    /// </summary>
    public override bool lowerBound( IElement pos )
    {
      m_CurrentPosition = ((BaseElement) pos).ElementNr;
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: lowerBound({1})", m_Parent.m_Name, m_CurrentPosition.ToString() );
      
      return searchElNr();
    }

    public override void getElement ( IElement pos )
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: getElement()", m_Parent.m_Name );
      try
      {
        if ( (m_CurrentPosition < 0) || ( m_CurrentPosition >= m_EndElement ) )
          m_ErrorHandler.localError ( BravozaMessageCode.AM_Runtime, "Not currently on a position." );
        if ( m_ItStat == IteratorStatus.OutofDate )
          m_ErrorHandler.localError ( BravozaMessageCode.AM_Runtime, "Iterator out of date." );
        ((BaseElement) pos).ElementNr = m_CurrentPosition;
      }
      catch( InternalException e )
      {
        m_ErrorHandler.handleException( e );
      }
    }
    
    public override IElement element
    {
      get
      {
        if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: element", m_Parent.m_Name );
        try
        {
          if ( m_CurrentPosition < 0 || m_ItStat == IteratorStatus.AtEnd )
            m_ErrorHandler.localError ( BravozaMessageCode.AM_Runtime, "Not currently on a position." );
          if ( m_ItStat == IteratorStatus.OutofDate )
            m_ErrorHandler.localError ( BravozaMessageCode.AM_Runtime, "Iterator out of date." );
          m_Element.ElementNr = m_CurrentPosition;
          return m_ElementWrapper;
        }
        catch( InternalException e )
        {
          m_ErrorHandler.handleException( e );
          return null;
        }
      }
    }

    public override bool lowerBoundLabel ( string label )
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: lowerBoundLabel({1})", m_Parent.m_Name, label );
      try
      {
        // An unknown label gives -538976289, which leaves the position negative.
        m_CurrentPosition = m_Parent.getElementSpace().getElement ( label );
        return searchElNr();
      }
      catch( InternalException e)
      {
        m_ErrorHandler.handleException( e );
        return false;
      }
    }

    public override bool lowerBoundLabel ( int label )
    {
      if ( tracer.IsDebugEnabled )
            tracer.DebugFormat( "{0}: lowerBoundLabel({1})", m_Parent.m_Name, label );
      m_ErrorHandler.directError( BravozaMessageCode.AM_InvalidUse, "Label type is not integer." );
      return false;
    }

    /// <summary>
    /// Wraps around: after the last element it returns 0 and restarts at the beginning.
    /// </summary>
    override public int cyclicNextElNr()
    {
      m_CurrentPosition ++;
      while( m_MissingElements.Contains( m_CurrentPosition ) )
      {
        m_CurrentPosition ++;
      }
      if ( m_CurrentPosition == m_EndElement )
      {
        m_CurrentPosition = -1;
        return 0;
      }
      return m_CurrentPosition;
    }
 }
}
