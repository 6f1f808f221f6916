using System;
using System.Reflection;
using log4net;
using log4net.Core;

namespace Bravoza.core
{
    /// <summary>
    /// Base for sets whose elements are named labels. Every integer-label overload reports that the
    /// set is not a subset of Integers instead of acting.
    /// </summary>
    internal abstract class BaseLabelSet : BaseSet
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor
        /// </summary>
        internal BaseLabelSet(rapi4net.RAPI.IData wrappedData, Session session, String szname) : base(wrappedData, session, szname)
        {}

        /// <summary>
        /// Casts the shared element space, so it assumes every label set was built over a
        /// LabelElementSpace.
        /// </summary>
        internal LabelElementSpace labelSpace
        {get
        {return (LabelElementSpace) m_ElementSpace;}

        }
        /// <summary>
        /// Return the number of time a label with a given name was read from a dataset
        /// </summary>
        /// <param name="label">name of the label</param>
        public abstract int getElNrDataLoaded(String label);


        /// <summary>
        /// Adds an element to this set
        /// </summary>
        /// <param name="element">the element to add</param>
        public override void add(IElement element)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: addElement({1})", m_Name,((BaseElement)element).ElementNr);

            try
            {
                errorIfReadOnly();
                BaseElement x = (BaseElement) element;
                // Elements can only move between sets that share one element space. Element
                // numbers from another space would point at unrelated labels.
                if (x.getSet().m_ElementSpace != m_ElementSpace)
                    m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "This is not an element of " + m_ElementSpace.m_Name + ".");
                // Adding an element that is already in the set does nothing, so a repeated add is
                // harmless.
                if (!checkInSetForWrite(x.ElementNr))
                {
                    if (!m_ElementSpace.validElNr(x.ElementNr))
                        m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Element does not exist.");
                    // A pending flush is checked before the insert is signalled, so the insert is
                    // counted against the current numbering.
                    m_ElementSpace.checkFlushNeeded();
                    m_ElementSpace.signalInsert();
                    setStoredElement(x.ElementNr);
                    // A non-negative stored number is a real element. A negative one is temporary
                    // until the next flush renumbers it.
                    if (getStoredElement() >= 0)
                        addRealElement();
                    else
                        addTempElement();
                }
            }
            catch (InternalException e)
            {
                // Errors are passed to the handler instead of thrown to the caller.
                m_ErrorHandler.handleException(e);
                return ;
            }
        }

        internal abstract void addRealElement();

        internal abstract void addTempElement();

        internal abstract void addNewElement();

        internal abstract override void addRealChildElement();

        internal abstract void addNewChildElement();

        // Renumber the elements of a set upon flush
        internal void renumber(int[] renumberarray)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: renumber", m_Name);

            foreach ( var elem in m_TempInserts)
            {
                // Only temporary inserts still flagged true are carried over. Ones set to false
                // are dropped.
                if (elem.Value)
                {
                    m_RealInserts[renumberarray[-elem.Key]] = true;
                }
            }
            // The temporary bookkeeping is reset after the carry-over, because no temporary
            // numbers remain after a flush.
            m_TempInserts.Clear();
            m_lastStepTemp = 8;
            m_reservedsizeTemp = 0;
            // Pending deletes may still hold temporary (negative) numbers. They are rewritten so
            // they stay valid after the flush.
            for (int i = 0; i < m_MyDeleteElements.Count; i++)
            {
                int e = m_MyDeleteElements[i];
                if (e < 0)
                    m_MyDeleteElements[i] = renumberarray[-e];
            }
        }


        internal abstract void addTempChildElement();

        /// <summary>
        /// Integer labels are not supported by a label set; reports an error
        /// </summary>
        /// <param name="label">the element's label</param>
        internal override int internalAddLabel(int label)
        {
            // The -1 return only happens if localError returns instead of throwing.
            m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Set is not a subset of Integers.");
            return - 1;
        }

        /// <summary>
        /// Add an element to this set based in its label.
        /// </summary>
        /// <param name="label">the label</param>
        public override void add(int label)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: addLabel({1})", m_Name,label);

            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is not a subset of Integers.");
        }

        public override void add(String label)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: addLabel({1})", m_Name,label);

            try
            {
                internalAddLabel(label);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Adds by label and returns the element number. obtainElement creates the label in the
        /// element space when it is new and leaves its number as the stored element.
        /// </summary>
        internal override int internalAddLabel(String label)
        {
            errorIfReadOnly();
            m_ElementSpace.checkFlushNeeded();
            bool newEl = m_ElementSpace.obtainElement(label);
            if (newEl)
            {
                m_ElementSpace.signalInsert();
                // A newly created label cannot be in this set yet, so it skips the membership
                // check.
                addNewElement();
            }
            else
            {
                if (!checkInSetForWrite(getStoredElement()))
                {
                    m_ElementSpace.signalInsert();
                    // This tests ">= 0", as add(IElement) does. Element number 0 takes the real
                    // path here.
                    if (getStoredElement() >= 0)
                        addRealElement();
                    else
                        addTempElement();
                }
            }

            // The number is read after the add, so a temporary element returns its negative
            // number.
            return getStoredElement();
        }

        /// <summary>
        /// Remove the element with a given label from this set
        /// </summary>
        /// <param name="label">the label of the element to remove</param>
        public override void remove(int label)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: deleteLabel({1})", m_Name,label);

            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is not a subset of Integers.");
        }

        /// <summary>
        /// Remove the element with a given label from this set
        /// </summary>
        /// <param name="label">the label of the element to remove</param>
        public override void remove(String label)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: deleteLabel({1})", m_Name,label);

            try
            {
                errorIfReadOnly();
                int el = m_ElementSpace.getElement(label);
                // This is the marker getElement returns for a label that is not in the root set.
                // An unknown label is reported and nothing is deleted.
                if (el == BaseElement.ElementNotPresent)
                {
                    m_ErrorHandler.localError(BravozaMessageCode.AM_Runtime, "The label \'" + label + "\' does not exist in the root set.");
                    return ;
                }
                deleteElNr(el);
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        public override bool contains(String label)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: findLabel({1})", m_Name,label);

            try
            {
                // A label missing from the element space passes getElement's result straight to
                // inSet, which decides what a non-existent element means.
                return inSet(getElementSpace().getElement(label));
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
                return false;
            }
        }

        /// <summary>
        /// Adds a set of elements based on their labels
        /// </summary>
        /// <param name="labels">the labels</param>
        public override void appendLabels(String[] labels)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: appendLabels( String[])", m_Name);

            try
            {
                errorIfReadOnly();
                // All pending changes are flushed before the bulk load, so the labels are numbered
                // against a settled element space. Changed data is then read back so cached state
                // matches.
                m_Session.flibAll();
                labelSpace.setLabels(this, false, labels);
                m_Session.getChangedData();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Sets the elements in this set based on their element labels
        /// </summary>
        /// <param name="labels">the element labels</param>
        public override void setLabels(String[] labels)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: setLabels( String[])", m_Name);

            try
            {
                errorIfReadOnly();
                // Replacing the contents empties the set (recursively) first, so only the given
                // labels remain. The true flag passed to setLabels marks this as a set, not an
                // append.
                emptyRecursive();
                m_Session.flibAll();
                labelSpace.setLabels(this, true, labels);
                m_Session.getChangedData();
            }
            catch (InternalException e)
            {
                m_ErrorHandler.handleException(e);
            }
        }

        /// <summary>
        /// Adds a set of elements to this set based on their labels
        /// </summary>
        /// <param name="labels">the labels</param>
        public override void appendLabels(int[] labels)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: appendLabels( int[])", m_Name);

            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is not a subset of Integers.");
        }

        /// <summary>
        /// Sets the elements in this set based on their element labels
        /// </summary>
        public override void setLabels(int[] labels)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: setLabels( int[])", m_Name);

            m_ErrorHandler.directError(BravozaMessageCode.AM_InvalidUse, "Set is not a subset of Integers.");
        }
    }
}
