/*
 * Keeps a registry of local service objects by name, guarded by a fair lock. Objects are
 * registered and unregistered by name, and a lookup by name returns the object or null.
 * getObjectId maps a name to that object's local object id.
 */
using Spring.Threading.Locks;
using armi4net.internals;
using log4net;
using System.Reflection;

using System.Collections.Generic;

namespace armi4net.Implementation
{
    internal class LocalObjectStore
        : ObjectStoreSkeleton, IObjectRegistrar
    {
        internal const int _ID_ = -1;

        private ILock     m_Lock;
        private Dictionary<string, IObject> m_mapString2ObjectId;

        internal LocalObjectStore()
        {
            m_Lock = new ReentrantLock(true);

            m_mapString2ObjectId = new Dictionary<string, IObject>();
        }

        /// <summary>
        /// Returns the local object id of the service registered as 'objectName'
        /// </summary>
        public override int getObjectId(string objectName)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("getObjectId");
            }
            // The name must be registered, because the lookup result is dereferenced without a
            // null check.
            return lookupObject(objectName).getLocalObjectId();
        }

        /// <summary>
        /// Looks up a service based on its 'strName'
        /// </summary>
        public IObject lookupObject(string strName)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("lookupObject");
            }

            IObject theObj = null;

            m_Lock.Lock();
            try {
                // An unknown name leaves theObj null and logs a warning when warnings are enabled.
                if (!(m_mapString2ObjectId.TryGetValue(strName, out theObj)) && logger.IsWarnEnabled) {
                    logger.Warn("request for named object '"+strName+"' faield");
                }
            }
            finally  {
                m_Lock.Unlock();
            }

            return theObj;
        }

        public void registerObject(string strName, IObject service)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("registerObject");
            }
            m_Lock.Lock();
            try {
                // Dictionary.Add throws ArgumentException for a name that is already registered,
                // so a name must be unregistered before it can be bound again.
                m_mapString2ObjectId.Add(strName, service);
            } finally  {
                m_Lock.Unlock();
            }
        }

        public void unregisterObject(string strName)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("unregisterObject");
            }
            m_Lock.Lock();
            try {
                // Removing a name that is not registered is ignored without error.
                m_mapString2ObjectId.Remove(strName);
            } finally  {
                m_Lock.Unlock();
            }
        }

        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
