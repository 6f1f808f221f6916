namespace armi4net.Implementation {

	/// <summary>
	/// Client-side handle for an object id on the other end of one connection.
	/// </summary>
	internal class RemoteObject : IRemoteObject {
    // members
    /// <summary> local object id</summary>
    private readonly int m_LocalObjectID;

    /// <summary> the dispatch channel of this remote object</summary>
    private readonly Connection m_Connection;

    /// <summary>
    /// -1 is the sentinel for the configured InvocationTimeout; any other value, including 0, is
    /// used as given in milliseconds.
    /// </summary>
    private const int _defaultTimeOut = -1;

    // constructor for receiving remote objects
    internal RemoteObject(int localObjectID, Connection connection) {
	    m_LocalObjectID = localObjectID;
	    m_Connection = connection;
	}

	// IRemoteObject
    public IRemoteRequest createRequest(int methodId, ICompletionHandler completionHandler, int nTimeoutMs) {
        PacketFactory packetFactory = m_Connection.PacketFactory;
        if (packetFactory == null) {
            // The connection has closed (its pointers are cleared): the call fails as one that
            // gets no answer.
            throw new TimeOutException("connection closed");
        }
        if (completionHandler == null) {
            // A null handler makes a notify request, and no completion handler is registered in
            // the packet factory.
            return new RemoteNotifyRequest(packetFactory.createRequestPacket(m_LocalObjectID, methodId, null), m_Connection);
        } else {
            RemoteInvocationCompletionHandler rich = new RemoteInvocationCompletionHandler();
            // The handler is stored in the factory map now; if the request is never executed, its
            // entry stays until the factory is cleared.
            IPacket packet = packetFactory.createRequestPacket(m_LocalObjectID, methodId, rich);

            if (nTimeoutMs == _defaultTimeOut) {
                nTimeoutMs = m_Connection.Core.getConfig().InvocationTimeout;
            }

            return new RemoteInvocationRequest(packet, completionHandler, m_Connection, rich, nTimeoutMs);
        }
    }

    // IRemoteObject
    public IRemoteRequest createRequest(int methodId, ICompletionHandler completionHandler) {
        return createRequest(methodId, completionHandler, _defaultTimeOut);
    }

    // IRemoteObject
    public bool refersToSame(IRemoteObject remoteObject) {
        // Reference equality on the connection: the same id on two connections refers to different
        // objects.
        return (m_LocalObjectID == remoteObject.getLocalObjectId()) && ((object)m_Connection == (object)remoteObject.getConnection());
    }

    /// <summary>
    /// get the local object id the remote end
    /// 
    /// </summary>
    /// <returns> the id which identifies the remote object within the remote end </returns>
    public int getLocalObjectId() {
        return m_LocalObjectID;
    }

    /// <summary>
    /// get the associated <code>Connection</code>
    /// 
    /// </summary>
    /// <returns> the connection of this remote object </returns>
    public IConnection getConnection() {
        return m_Connection;
    }
	}
}
