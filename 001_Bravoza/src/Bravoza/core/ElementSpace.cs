using System;
using System.Collections.Generic;
using log4net;
using System.Diagnostics;

/**
 * This is the basic (abstract) class for a label space. There are currently two subclasses.
 * An Element-label pair always belongs to an ElementSpace.
 * The class members are named accordingly.
 * Element-labels are stored in Index Domains (BaseSet).
 */
namespace Bravoza.core
{
    /// <summary>
    /// Base for label spaces; tracks every set in the space and the pending insert and delete flags
    /// used when flushing.
    /// </summary>
    internal abstract class ElementSpace
    {
        /**
         * Current element label.
         * This is a static member of this class.
         * This is to emulate the more C++ like semantics of input parameters and return values.
         */
        private static int m_StackElnr = 0;
        /// <summary>
        /// Shared by every ElementSpace and every thread; it has no locking, so concurrent use can
        /// overwrite the value.
        /// </summary>
        internal static int StackElnr
        {
            get
            {
                return m_StackElnr;
            }
            set
            {
                m_StackElnr = value;
            }
        } // end Stack

        internal Session m_Session;
        protected bool m_ActiveInserts = false;
        protected bool m_ActiveDeletes = false;
        internal string m_Name;
        internal LabelRootSet m_LabelRootSet;

        /// <summary>
        /// A HashSet, so registering the same set twice keeps only one entry, and one unregister
        /// removes it.
        /// </summary>
        protected HashSet<BaseSet> m_Sets = new HashSet<BaseSet>();


        ///
        /// Constructor / destructor
        ///

        internal ElementSpace(Session session, String name)
        {
            if (tracer.IsDebugEnabled)
                tracer.Debug("ctor");

            m_Session = session;
            m_Name = name;
        }

        internal virtual void dtor()
        {
            if (tracer.IsDebugEnabled)
                tracer.Debug("dtor");

            m_Sets = null;
            m_Session = null;
            m_Name = null;
        }

        ///
        /// set management
        ///

        /**
         * store all sets in our space.
         */
        internal void registerSet(BaseSet bs)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: registerSet", m_Name);

            m_Sets.Add(bs);
        }

        internal void registerSet(LabelRootSet bs)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: registerSet", m_Name);

            m_Sets.Add(bs);
            // Only one label root set per space; registering a second one replaces the first in
            // m_LabelRootSet.
            m_LabelRootSet = bs;
        }

        internal void unregisterSet(BaseSet bs)
        {
            if (tracer.IsDebugEnabled)
                tracer.DebugFormat("{0}: unregisterSet", m_Name);

            // Clears the root set reference so it does not outlive its removal from m_Sets.
            if (bs == m_LabelRootSet)
            {
                m_LabelRootSet = null;
            }

            m_Sets.Remove(bs);
        }

        /**
         * Check if there are outstanding deletes and register a delete action if there are;
         * the flush action will then flush pending deletions
         */
        internal void signalDelete()
        {
            // The session is told only on the first delete, so it gets one notification until the
            // deletes are flushed.
            if (!m_ActiveDeletes)
            {
                m_ActiveDeletes = true;
                m_Session.signalDelete();
            }
        }

        /**
         * Check for pending delete requests.
         */
        internal bool hasDelete()
        {
            return m_ActiveDeletes;
        }

        /**
         * Register that this space contains pending inserts that have not been flushed yet.
         */
        internal void signalInsert()
        {
            // Unlike signalDelete, the session is not notified; inserts are only picked up by
            // flushSetInserts.
            m_ActiveInserts = true;
        }

        /**
         * Check for pending insert requests.
         */
        internal bool hasInsert()
        {
            return m_ActiveInserts;
        }

        ///
        /// flush functions
        ///

        /**
         * Flush all pending inserts in this space.
         * this checks for inserts in sets
         * @param requestNr update count wanted
         * @returns latest RequestNr::m_UpdateCount
         */
        internal int flushSetInserts(int requestNr, DateTime? timeout = null)
        {
            // No pending inserts returns 0 without contacting any set.
            if (!m_ActiveInserts) return 0;

            if(tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: flushSetInserts", m_Name);
            }

            int cnt = 0;
            foreach (BaseSet bs in m_Sets)
            {
                // The counts from all sets are added up and returned to the caller.
                cnt += bs.flushInserts(requestNr, false, timeout);
            }

            // The flag is cleared only after all sets have flushed; if a set throws, the flag
            // stays set and the next flush tries again.
            m_ActiveInserts = false;
            return cnt;
        }

        /**
         * Flush all pending deletes in this space.
         * this checks for deletes in sets
         */
        internal void flushSetDeletes(int requestNr, DateTime? timeout)
        {
            if (!m_ActiveDeletes) return;

            if(logger.IsDebugEnabled)
            {
                logger.DebugFormat("{0}: flushSetDeletes", m_Name);
            }

            foreach (BaseSet bs in m_Sets)
            {
                bs.flushDeletes(requestNr, timeout);
            }

            // Cleared after every set has flushed, so an exception leaves the deletes pending.
            m_ActiveDeletes = false;
        }

        internal void checkFlushNeeded()
        {
            // Only pending deletes force a full session flush; pending inserts are left alone
            // here.
            if (m_ActiveDeletes)
                m_Session.flushAll(true, -1);
        }

        internal virtual void clearBuffers()
        {
            if(tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("{0}: clearBuffers", m_Name);
            }

            foreach (BaseSet bs in m_Sets)
            {
                bs.clearBuffers();
            }

            m_ActiveInserts = false;
            // Both flags are reset without contacting the server, so buffered changes are
            // discarded.
            m_ActiveDeletes = false;
        }

        ///
        /// functions to be implemented by concrete element spaces; identifier spaces and element label spaces
        ///
        internal abstract String getLabel(int elnr);
        internal abstract int getElement(String name);
        internal abstract bool validElNr(int elnr);
        internal abstract void resetError();
        internal abstract void onChanged();
        internal abstract bool isInteger();

        ///
        /// new functions for new server side approach - all pending inserts are sent just before we need server data
        ///
        internal abstract void realizeLabels(int requestNr);
        internal abstract bool obtainElement(string label);
        internal abstract bool rootSetDeleted(int elnr);

        ///
        /// logging stuff
        ///
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog tracer = LogManager.GetLogger("trace." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    } // end ElementSpace
}
