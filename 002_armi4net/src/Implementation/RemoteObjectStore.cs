using System;
using armi4net.internals;

namespace armi4net.Implementation {

	/// <summary>
	/// associates an URI with an IObjectStore interface to use to lookup remote objects.
	/// we can also add authentification in this class as it is the only place
	/// known externally and internally.
	/// </summary>
	internal class RemoteObjectStore : IObjectRegister {
        /// <summary>classname for logging purposes</summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // members
        /// <summary> the URI of the dispatch channel</summary>
        private readonly string m_strURI;

        /// <summary> object name to object id store</summary>
        private readonly ObjectStoreStub m_ObjectStore;

        /// <summary> lazyly initialized connection</summary>
        private Connection m_Connection;

        /// <summary> internal constructor</summary>
        /// <param name="URI"> chosen URI </param>
        /// <param name="objectStore"> remote object store</param>
        internal RemoteObjectStore(string URI, ObjectStoreStub objectStore) {
    	    m_strURI = URI;
    	    m_ObjectStore = objectStore;
        }

        /// <summary>
        /// Lookup for a remote object store
        /// 
        /// </summary>
        /// <param name="name"> the name of the remote object to lookup </param>
        /// <returns> the remote object or null </returns>
        /// <exception cref="InvalidUseException">
        ///             invalid usage of this method </exception>
        public IRemoteObject lookupRemoteObject(string name) {
    	    // Looks up the id via the remote object store; an id of 0 means not found and yields
    	    // null.
    	    if (name == null) {
    		    throw new InvalidUseException("IObjectRegister.lookupRemoteObject: argument 'name' should not be null");
    	    }
    	    int objectId = 0;
    	    try {
                objectId = m_ObjectStore.getObjectId(name);
            } catch (UserException e) {
                if (logger.IsErrorEnabled) {
				    logger.Error("[" + m_strURI + "]:lookupRemoteObject", e);
			    }
			    throw new InternalException("[" + m_strURI + "]:lookupRemoteObject", e);
		    }
		    if (m_Connection == null) {
                IConnection connection = m_ObjectStore.getRemoteObject().getConnection();
                try {
                    // A cast failure is not thrown by the connection's type here but yields null,
                    // and m_Connection stays null so the next lookup retries.
                    m_Connection = (Connection)connection;
                } catch (Exception) {
                    return null;
                }
		    }

            // Check-then-set on m_Connection is not locked; concurrent lookups can each assign it,
            // with the same value.
            if (objectId != 0 && m_Connection != null) {
			    return new RemoteObject(objectId, m_Connection);
		    }
		    return null;
        }
	}
}
