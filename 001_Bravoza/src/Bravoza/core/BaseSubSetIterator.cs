/*
 * Iterates a set by walking a list of element numbers kept in ascending order, the parent's
 * m_Elements. reset pushes pending inserts and deletes through the session, reloads the parent's
 * elements and rebinds to that list, which also clears an out-of-date status. next and the element
 * accessors refuse to run while the parent has marked the iterator out of date. lowerBound and
 * searchElnr position by binary search, and cyclicNextElNr walks the list without status checks,
 * wrapping back to the start.
 */
using System;
using System.Collections.Generic;
using rapi4net.RAPI;
using log4net;


namespace Bravoza.core
{
    internal abstract class BaseSubSetIterator : BaseSetIterator
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Shared with the parent, not copied. reset reads m_Parent.m_Elements again after
        /// getElements runs.
        /// </summary>
        protected List<int> m_Elements;


        internal BaseSubSetIterator(List<int> elements, BaseSet parent,
        ErrorHandler errorHandler) :
                base(parent, errorHandler)
        {
            m_Elements = elements;
        }


        internal override void dtor()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("dtor");
            }
            m_Elements = null;
            base.dtor();
        }

        public override void reset()
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("reset");
            }
            try
            {
                // Flushing first makes the reloaded list include local changes that are still
                // buffered.
                if (m_Parent.m_ElementSpace.hasDelete() ||
                m_Parent.m_TempInserts.Count > 0 ||
                m_Parent.m_RealInserts.Count > 0)
                {
                    m_Parent.Session.flushAll(true);
                }
                m_Parent.getElements();
                m_Elements = m_Parent.m_Elements;
                m_CurrentPosition = -1;
                m_ItStat = IteratorStatus.Running;
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        public override bool next()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("next");
            }
            try
            {
                if (m_ItStat == IteratorStatus.OutofDate)
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Iterator out of date.");
                }
                if (m_ItStat == IteratorStatus.AtEnd)
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Iterator already at end!");
                }
                // Advancing from -1 reaches index 0. Stepping past the last element sets AtEnd,
                // and a further call is reported as invalid use.
                m_CurrentPosition++;
                if (m_CurrentPosition < m_Elements.Count)
                {
                    return true;
                }
                m_ItStat = IteratorStatus.AtEnd;
                return false;
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        /// <summary>
        /// Unlike reset, it does not reload elements: the status becomes Running and the search
        /// runs on the list currently held. Failures are not caught here.
        /// </summary>
        public override bool lowerBound(IElement pos)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("lowerBound");
            }
            m_ItStat = IteratorStatus.Running;//should be called anyway
            int elem = ((BaseElement)pos).ElementNr;
            return searchElnr(elem);
        }

        public override void getElement(IElement pos)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("getElement");
            }
            try
            {
                // The position is checked before the status, so an out-of-date iterator that sits
                // before the first element reports the position error.
                if (m_CurrentPosition < 0 || m_CurrentPosition >= m_Elements.Count)
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Not currently on a position.");
                }
                if (m_ItStat == IteratorStatus.OutofDate)
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Iterator out of date.");
                }
                ((BaseElement)pos).ElementNr = m_Elements[m_CurrentPosition];
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        public override IElement element
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("element");
                }
                try
                {
                    if (m_CurrentPosition < 0 || m_CurrentPosition >= m_Elements.Count)
                    {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Not currently on a position.");
                        return m_ElementWrapper;
                    }
                    if (m_ItStat == IteratorStatus.OutofDate)
                    {
                        m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "Iterator out of date.");
                        return m_ElementWrapper;
                    }
                    // Every successful call writes into the same m_Element and returns the same
                    // m_ElementWrapper instance. When localError does not throw, the wrapper is
                    // returned unchanged.
                    m_Element.ElementNr = m_Elements[m_CurrentPosition];
                    return m_ElementWrapper;
                }
                catch (InternalException e)
                {
                    m_ErrorHandler.handleException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// On a miss, BinarySearch returns the bitwise complement of the insertion point, so ~
        /// gives the index of the first larger element. Example with [3, 7, 9]: 7 gives index 1,
        /// and 5 gives ~1, so index 1 (the 7) and true. 10 gives index 3, equal to Count, so the
        /// iterator is set AtEnd and returns false.
        /// </summary>
        protected bool searchElnr(int elem)
        {
            m_CurrentPosition = m_Elements.BinarySearch(elem);
            if (m_CurrentPosition >= 0)
            {
                return true;
            }
            m_CurrentPosition = ~m_CurrentPosition;
            if (m_CurrentPosition == m_Elements.Count)
            {
                m_ItStat = IteratorStatus.AtEnd;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Ignores the status. After the last element it returns 0 and resets to -1, so the next
        /// call starts again at the first: [3, 7] yields 3, 7, 0, 3, and so on.
        /// </summary>
        public override int cyclicNextElNr()
        {
            m_CurrentPosition++;
            if (m_CurrentPosition >= m_Elements.Count)
            {
                m_CurrentPosition = -1;
                return 0;
            }
            return m_Elements[m_CurrentPosition];

        }

    }
}
