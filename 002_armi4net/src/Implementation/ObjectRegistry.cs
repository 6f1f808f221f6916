/*
 * Maps local integer ids to hosted skeleton objects under a fair lock. register either takes the
 * next id from a counter or uses one chosen by the caller, adds the skeleton to the map, and
 * writes the id and core back into it with setLocalObjectId. unregister removes the skeleton and
 * resets its id to 0. getHostedObject looks a skeleton up by id, and terminate logs and clears any
 * still registered.
 */
using System;
using Spring.Threading.Locks;

using System.Collections.Generic;
using log4net;
using System.Reflection;

namespace armi4net.Implementation
{
    internal class ObjectRegistry
    {
        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private ILock                m_Lock;
        private ICondition           m_Condition;
        private Dictionary<int, ISkeletonObject> m_mapID2Skeleton;
        /// <summary>
        /// The last id handed out; ids start at 1, leaving 0 for a skeleton that has no id.
        /// </summary>
        private int                 m_lastObjectId;
        private ICore               m_Core;

        internal ObjectRegistry(ICore core)
        {
            m_Lock            = new ReentrantLock(true);
            m_Condition       = m_Lock.NewCondition();
            m_mapID2Skeleton  = new Dictionary<int, ISkeletonObject>();
            m_Core            = core;

            m_lastObjectId   = 0;
        }

        internal void register(ISkeletonObject skelObj)
        {
            if (logger.IsDebugEnabled) {  logger.Debug("register");  }

            int curObjId = skelObj.getLocalObjectId();
            // A non-zero id means the skeleton is already registered, so it is refused before any
            // id is used up.
            if (curObjId != 0) {
                throw new InvalidUseException("skeleton object already has an object Id");
            }

            m_Lock.Lock();
            try {
                // Pre-increment, so the first call gives id 1; the id stays used up even if
                // register_nolock throws.
                curObjId = ++m_lastObjectId;

                register_nolock(curObjId, skelObj);
            }
            finally {
                m_Lock.Unlock();
            }
        }

        private void register_nolock(int curObjId, ISkeletonObject skelObj)
        {
            // Refuses an id already in the map, for example one given to register(int, ...) that
            // the counter later reaches.
            if (m_mapID2Skeleton.ContainsKey(curObjId)) {
                throw new InvalidUseException("id of skeleton object does not correspond with registered object");
            }

            m_mapID2Skeleton.Add(curObjId, skelObj);
            // The id and core are written into the skeleton only after its map entry exists.
            skelObj.setLocalObjectId(curObjId, m_Core);
        }

        internal ISkeletonObject getHostedObject(int objectID)
        {
            ISkeletonObject skelObj = null;

            m_Lock.Lock();
            try {
                // An unknown id leaves skelObj null.
                m_mapID2Skeleton.TryGetValue(objectID, out skelObj);
            }
            finally {
                m_Lock.Unlock();
            }

            return skelObj;
        }

        internal void unregister(ISkeletonObject skelObj)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("unregister("+skelObj.getLocalObjectId()+")");
            }

            m_Lock.Lock();
            try {
                m_mapID2Skeleton.Remove(skelObj.getLocalObjectId());
                // Id 0 with a null core marks the skeleton unregistered, so it can be passed to
                // register again.
                skelObj.setLocalObjectId(0, null);
            }
            finally {
                m_Lock.Unlock();
            }
        }

        internal void register(int objectId, ISkeletonObject skeletonObject)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("register("+objectId+", ...)");
            }

            m_Lock.Lock();
            try {
                // A caller-chosen id does not advance m_lastObjectId.
                register_nolock(objectId, skeletonObject);
            }
            finally {
                m_Lock.Unlock();
            }
        }

        internal void terminate()
        {
            m_Lock.Lock();
            try {
                if (m_mapID2Skeleton.Count > 0) {
                    if (logger.IsWarnEnabled) {
                        logger.WarnFormat("while terminating the following "+
                                "{0} HostedObjects(s) were active:",
                                m_mapID2Skeleton.Count);
                    }
                    foreach (int id in m_mapID2Skeleton.Keys) {
                        if (logger.IsWarnEnabled) {
                            logger.WarnFormat("still active: '{0}'", id);
                        }
                    }
                    // Entries are dropped without resetting the skeletons' own ids.
                    m_mapID2Skeleton.Clear();
                }
            }
            finally {
                m_Lock.Unlock();
            }
        }
    }
}
