/*
 * Holds the state that every set iterator shares: the parent set, its error handler, a position
 * and a status. The position starts at -1, before the first element, and the parent flips the
 * status to OutofDate when its data changes. Navigation is left to subclasses, while createElement
 * and elementCompatible defer to the parent set. close hands the iterator back to the parent,
 * which disposes it and releases the reference it held.
 */
using log4net;


namespace Bravoza.core
{
    internal abstract class BaseSetIterator : ISetIterator
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace."+System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected enum IteratorStatus
        {
            Running = 0,
            OutofDate = 1,
            AtEnd = 2
        }
        protected BaseSet m_Parent;
        protected ErrorHandler m_ErrorHandler;
        /// <summary>
        /// Defaults to Running (0). setOutOfDate is called from the parent's onChanged.
        /// </summary>
        protected IteratorStatus m_ItStat;
        /// <summary>
        /// -1 means before the first element, and ToString reports it that way.
        /// </summary>
        protected int m_CurrentPosition = -1;
        protected Element m_Element;
        protected ConstElement m_ElementWrapper;


        internal BaseSetIterator(BaseSet parent, ErrorHandler errorHandler)
        {
            m_Parent = parent;
            m_ErrorHandler = errorHandler;
        }


        /// <summary>
        /// Only drops references. The parent's reference count is adjusted by removeIterator, not
        /// here.
        /// </summary>
        internal virtual void dtor()
        {
            m_Parent = null;
            m_ErrorHandler = null;
            m_Element = null;
        }

        public void close()
        {
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("{0}: close()", m_Parent.m_Name);
            }
            // removeIterator disposes this iterator, so m_Parent is null afterwards.
            m_Parent.removeIterator(this);
        }

        abstract public int cyclicNextElNr();


        internal void setOutOfDate()
        {
            m_ItStat = IteratorStatus.OutofDate;
        }


        internal void setRunning()
        {
            if (m_ItStat != IteratorStatus.Running)
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.DebugFormat("setRunning()");
                }
                m_ItStat = IteratorStatus.Running;
            }
        }


        public abstract void reset();

        public abstract bool next();

        public abstract bool lowerBound(IElement pos);

        public abstract bool lowerBoundLabel(string label);
        public abstract bool lowerBoundLabel(int label);


        public abstract void getElement(IElement pos);

        public abstract IElement element { get; }

        public IElement createElement()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: createElement()", m_Parent.m_Name);
            }
            return m_Parent.createElement();
        }

        public bool elementCompatible(IElement element)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: elementCompatible()", m_Parent.m_Name);
            }
            return m_Parent.elementCompatible(element);
        }

        /// <summary>
        /// Status is checked before position, so an out-of-date iterator is shown as such even when
        /// its position is valid.
        /// </summary>
        public override string ToString()
        {
            if (m_ItStat == IteratorStatus.AtEnd)
            {
                return m_Parent.m_Name + "(at end)";
            }
            else if (m_ItStat == IteratorStatus.OutofDate)
            {
                return m_Parent.m_Name + "(out of date)";
            }
            else if (m_CurrentPosition < 0)
            {
                return m_Parent.m_Name + "(before first)";
            }
            else
            {
                return m_Parent.m_Name + "@" + element.ToString();
            }
        }
    }
}
