using armi4net.internals;

namespace armi4net.Implementation {
	    /// <summary>
	    /// Creates object store proxies for URIs via the well-known object id -1.
	    /// </summary>
	    internal class RemoteObjectStoreManager {
            /// <summary>classname for logging purposes</summary>
            private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	    // members
	    /// <summary>the engine </summary>
	    private ICore m_Core;

	    /// <summary>constructor </summary>
	    /// <param name="core">IARMI implementation object</param>
	    internal RemoteObjectStoreManager(ICore core) {
	    	m_Core = core;
	    }

	    /// <summary>lookup a remote object store and associate it with an URI
	    /// </summary>
	    /// <param name="strURI">URI of the remote object store</param>
	    /// <param name="strConnectOptions"> further connection options </param>
	    /// <returns> the associated RemoteObjectStore </returns>
	    internal RemoteObjectStore getRemoteObjectStore(string strURI, string strConnectOptions) {
	    	// this is a so called bootstrapping issue. we need to
	    	// create a IObjectStore proxy to interface with the remote
	    	// object store. we will create a stub with the id -1
	    	if (logger.IsDebugEnabled) {
	    	logger.Debug("lookupObject('" + strURI + "','" + strConnectOptions + "'");
	    	}

	    	// create a remote object for the the "well known object" -1 (objectstore)
	    	string strConnectionData = strURI + "?" + (-1);
	    	
	    	IRemoteObject remoteObject = m_Core.uri2object(strConnectionData, strConnectOptions);
	    	// The cast assumes createStub returns ObjectStoreStub for IObjectStore; any other stub
	    	// type throws InvalidCastException.
	    	ObjectStoreStub objectStore = (ObjectStoreStub)m_Core.createStub<IObjectStore>(remoteObject);
	    	return new RemoteObjectStore(strURI, objectStore);
	    }

		/// <summary>called by the engine when terminated</summary>
		internal void terminate() {
	    	if (logger.IsDebugEnabled) {
	    		logger.Debug("terminate");
	    	}
	    	// After terminate m_Core is null, so a further getRemoteObjectStore throws
	    	// NullReferenceException.
	    	m_Core = null;
	    }
	}
}
