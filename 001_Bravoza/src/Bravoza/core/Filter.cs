using System;
using System.Linq;
using System.Text;
using rapi4net.RAPI;
using log4net;

/**
 * This file contains the implementation of the IFilter interface as well as the
 * FilterIml class. The implementation is almost identical to the one in java
 * and C#.
 */
namespace Bravoza.core
{
    /// <summary>
    /// The indexer specifies what &quot;chunk&quot; of the data to administrate. 
    ///      A filter is always defined with respect to an index domain, and selects a
    ///      subset of this index domain. Specifying a value of one of the indices
    ///      selects only the data corresponding to that element. Restricting one of
    ///      the indices to be in a subset selects all the data in the data object
    ///      where this index is in one of the selected elements of the subset.
    /// </summary>
    /// <remarks>
    /// Since we can now apply filters on the same variable with different filters 
    ///      simultaneously, we must define a number of things given different fter objects.
    ///      The fundamental question is then: How can we still use the same
    ///      problem instance for two different filters? If we can do that then we
    ///      can still share most things of that problem instance. Certain things like
    ///      the simulation name must be separate, but most other things can be
    ///      shared. If the problem instance is also shared between different filters,
    ///      we must again ascertain what semantics we must impose.
    ///      <ul>
    ///      <li> copy-assignment: should assignment between two filters be allowed
    ///      <li> within-scope: are variables always set to their dense values when a
    ///      new filter is opened on a problem instance
    ///      <li> closing filters: does closing a filter trigger calls to the
    ///      RapiDataManager.closeFilter function
    ///      </ul>
    /// </remarks>
    internal sealed class Filter : IFilter
    {
        /**
         * this filter's errorhandler
         */
        private ErrorHandler m_ErrorHandler;

        /**
         * Domains which restrict the single index element
         * (now always the same dimension as tuple)
         */
        private BaseSet[] m_DomainRestrictions;

        /**
         * This is the tuple which defines the 'active' part of a filter if no domain restrictions are given.
         * At construction we check is all elements are from distinct labelspaces.
         */
        internal Tuple m_Tuple;

        /**
         * Session for filter lifetime management.
         */
        private Session m_Session;

        /**
         * Copy constructor, used by rap driver.
         */
        internal Filter(Filter filter)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("copy-ctor");
            }

            m_ErrorHandler = filter.m_ErrorHandler;
            m_Tuple = (Tuple) filter.m_Tuple.clone();

            int dim = m_Tuple.m_Dimension;
            m_DomainRestrictions = new BaseSet[dim];
            for (int i = 0; i < dim; i++)
            {
                m_DomainRestrictions[i] = filter.m_DomainRestrictions[i];
                if (m_DomainRestrictions[i] != null)
                {
                    // Each restriction shared with the source filter gets its reference count
                    // raised, so both filters can close it independently.
                    m_DomainRestrictions[i].increaseRefCnt();
                }
            }
            
            m_Session = filter.m_Session;
            m_Session.registerFilter(this);
        }

        /**
         * Constructor for the RapiSessionImpl's newFilter().
         * @param sets defines a new dimensionality for this filter.
         */
        internal Filter(BaseSet[] sets)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("ctor");
            }

            // The session comes from the first set, so sets must not be empty.
            m_Session = sets[0].Session;
            m_Tuple = new Tuple(m_Session, sets.Length, sets);
            int dim = m_Tuple.m_Dimension;
            m_DomainRestrictions = new BaseSet[dim];

            // create own error handler
            m_ErrorHandler = new ErrorHandler(m_Session, "Filter");

            m_Session.registerFilter(this);

            for (int i = 0; i < dim; i++)
            {
                // Every level starts with this marker number, which isFixed treats as "not fixed"
                // (a wildcard).
                m_Tuple.internalGetElement(i).ElementNr = BaseElement.FreeElement;
            }
        }

        /**
         * Close this filter and clean up session resources.
         */
        public void close()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("close");
            }

            try
            {
                for (int j = m_Tuple.m_Dimension, i = 0; i < j; i++)
                {
                    if (m_DomainRestrictions[i] != null)
                    {
                        // Each restriction releases the reference that restrict or the copy
                        // constructor added.
                        m_DomainRestrictions[i].internalClose();
                    }
                }

                m_Tuple.close();
                m_Session.closeFilter(this);
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        /**
         * Destructor that explicitly clean up session.
         */
        internal void dtor()
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("dtor");
            }

            m_DomainRestrictions = null;
            m_Session = null;
            m_Tuple = null;
        }

        /**
         * Clear at given level.
         * @param level defines the dimension to 'clear'.
         */
        private void clear(int level)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("clear");
            }

            // clear restriction
            if (m_DomainRestrictions[level] != null)
            {
                // The old set restriction is released before the level is reset, so restricting
                // again does not leak a reference.
                m_DomainRestrictions[level].internalClose();
                m_DomainRestrictions[level] = null;
            }

            // and the element to NA
            m_Tuple.internalGetElement(level).ElementNr = BaseElement.FreeElement;
        }

        /**
         * Restrict a level to a set.
         * @param level defines the dimension to (re)set.
         * @param domain is the domain restriction at that level.
         */
        public void restrict(int level, ISetData domain)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("restrict level {0} to domain {1}", level, domain);
            }

            try
            {
                checkSetCompatible(level, (BaseSet) domain);

                // Compatibility is checked before clear, so a rejected domain leaves the previous
                // restriction in place.
                clear(level);

                m_DomainRestrictions[level] = (BaseSet) domain;
                // The filter takes its own reference, which clear or close gives back.
                m_DomainRestrictions[level].increaseRefCnt();
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        public void restrict(int level, IElement element)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("restrict level {0} to element {1}", level, ((BaseElement) element).ElementNr);
            }

            try
            {
                BaseElement ve = (BaseElement) element;

                // verify that element is non-NA
                if (!ve.validNumber())
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Element is not assigned.");
                }

                // check if element is compatible
                checkSetCompatible(level, ve.getSet());

                // clear current restriction
                clear(level);

                // store new element to filter
                m_Tuple.internalGetElement(level).ElementNr = ve.ElementNr;
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        public void restrict(int level, string label)
        {
            try
            {
                // find element by string label
                Element ve = m_Tuple.m_Elements[level];
                // The label is checked against the level's domain set, and clear runs only once it
                // is known to be valid.
                if (!ve.m_Set.contains(label))
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, String.Format("Label '{0}' is not part of domain set '{1}' on level {2}.", label, ve.m_Set.Name, level));
                }

                clear(level);
                ve.Label = label;
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        public void restrict(int level, int label)
        {
            try
            {
                Element ve = m_Tuple.m_Elements[level];
                if (!ve.m_Set.contains(label))
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, String.Format("Label '{0}' is not part of domain set '{1}' on level {2}.", label, ve.m_Set.Name, level));
                }

                clear(level);
                ve.IntLabel = label;
            }
            catch (InternalException ex)
            {
                m_ErrorHandler.handleException(ex);
            }
        }

        /**
         * Check whether a index level is fixed (or a wildcard).
         * @returns wether a level is fixed or not.
         */
        internal bool isFixed(int level)
        {
            // Any element number other than the marker counts as fixed.
            return m_Tuple.internalGetElement(level).ElementNr != BaseElement.FreeElement;
        }

        internal IElement getElement(int level)
        {
            return m_Tuple.m_Elements[level];
        }

        internal ISetData getDomain(int level)
        {
            return m_DomainRestrictions[level];
        }

        /**
         * Create rapi filter.
         */
        internal int createRapiFilter(BaseSet[] domains, rapi4net.RAPI.Filter rapifilter)
        {
            if (domains.Length != m_Tuple.Dimension)
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "This filter dimension does not match the number of index domains.");
            }

            // verify element
            int nRestrictions;
            for (int i = 0; i < domains.Length; i++)
            {
                // Every level's element must fit its domain, fixed or not; localError throws on
                // the first mismatch.
                if (!domains[i].elementCompatible((BaseElement) m_Tuple.internalGetElement(i)))
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Root sets mismatch.");
                }
            }

            // set up arrays to fill
            rapifilter.domains = new string[domains.Length];
            rapifilter.elements = new int[domains.Length];

            // consider one restriction for each specified element
            nRestrictions = domains.Length;

            // loop over all dimensions
            for (int i = 0; i < domains.Length; i++)
            {
                if (isFixed(i))
                {
                    // we have a fixed specification so we do not need a transform
                    rapifilter.domains[i] = "";
                    rapifilter.elements[i] = m_Tuple.internalGetElement(i).ElementNr;
                    nRestrictions--;
                }
                else
                {
                    // A wildcard level sends the marker number; a domain name is sent only for a
                    // restriction that differs from the full domain.
                    rapifilter.elements[i] = BaseElement.FreeElement;
                    if (m_DomainRestrictions[i] != null && m_DomainRestrictions[i] != domains[i])
                    {
                        // we have some specific domain
                        rapifilter.domains[i] = m_DomainRestrictions[i].Name;
                    }
                    else
                    {
                        // there is no specific filter in this direction
                        rapifilter.domains[i] = "";
                    }
                }
            }
            // Example: three domains with level 1 fixed returns 2.
            return nRestrictions;
        }

        private void checkSetCompatible(int level, ISetData domain)
        {
            BaseSet dom = m_Tuple.m_Elements[level].m_Set;
            BaseSet bsdomain = (BaseSet) domain;

            if (dom.getElementSpace() != bsdomain.getElementSpace())
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Filter level " + level + " ('" + dom.Name + "') is not compatible with specified set '" + bsdomain.Name + "'.");
            }

            // A set is accepted if it is the level's domain itself or a subset of it.
            if (bsdomain != dom && !bsdomain.isSubSetOf(dom, true))
            {
                m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Specified set '" + bsdomain.Name + "' is not a subset of domain - filter level " + level + " ('" + dom.Name + "').");
            }
        }


        ///
        ///  interface implementation IFilter - properties
        ///
        /// <summary>
        /// Returns the number of dimensions of this filter.
        /// </summary>
        /// <returns>Dimension</returns>
        internal int Dimension
        {
            get { return m_Tuple.Dimension; }
        }


        /// <summary>
        /// Return the short string representation - of the filter.
        /// used in log messages.
        /// </summary>
        /// <returns>a string indicating the identifier tuple</returns>
        public override String ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Filter<");
            appendFilterDescription(sb);
            sb.Append(">");
            return sb.ToString();
        }

        internal void appendFilterDescription(System.Text.StringBuilder sb)
        {
            
            int count = 0;
            for (int i=0; i<Dimension; i++)
            {
                // Example output: "Filter<@a,*,S>"; "@" marks a fixed element and "*" an
                // unrestricted level.
                if (i>0) 
                {
                    sb.Append(",");
                }
                                                
                if (isFixed(i))
                {
                    sb.Append("@");
                    sb.Append(getElement(i).ToString());
                }
                else
                {
                    BaseSet setRestr = m_DomainRestrictions[i];
                    // A restriction equal to the full domain is written as "*", the same as in
                    // createRapiFilter.
                    if (setRestr != null && setRestr != m_Tuple.m_Elements[i].m_Set)
                    {
                        sb.Append(setRestr.Name);
                    }
                    else
                    {
                        sb.Append("*");
                    }
                    count++;
                }
                
            }
        }


        ///
        /// log4net stuff
        ///
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    } // end Filter
}
