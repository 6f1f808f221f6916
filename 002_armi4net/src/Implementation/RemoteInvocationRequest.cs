namespace armi4net.Implementation {

	/// <summary>
	/// defines a request being a remote invocation request with a returning value.
	/// </summary>
	/// <seealso cref= RemoteObject#createRequest </seealso>
	internal class RemoteInvocationRequest : IRemoteRequest {

    // members
    /// <summary> the <code>Packet</code> which has to be send to perform the remote invocation </summary>
    private readonly IPacket m_Packet;

    /// <summary> the callback object for the result </summary>
    private readonly ICompletionHandler m_CompletionHandler;
    /// <summary> the <code>Connection</code> to send the <code>Packet</code> with </summary>
    private readonly Connection m_Connection;
    /// <summary> callback object for the response, only <code>null</code> in case of type <i>Notify</i> </summary>
    private readonly RemoteInvocationCompletionHandler m_RICH;

    /// <summary> timeout value</summary>
    private readonly int m_nTimeoutMs;

    /// <summary> constructor for an async request</summary>
    /// <param name="packet"> packet to send </param>
    /// <param name="completionHandler"> invocation completion handler </param>
    /// <param name="connection"> connection to send the packet how </param>
    /// <param name="rich"> remote invocation context completion handler </param>
    /// <param name="nTimeoutMs"> time value to wait until timeout </param>
    internal RemoteInvocationRequest(IPacket packet, ICompletionHandler completionHandler, Connection connection, RemoteInvocationCompletionHandler rich, int nTimeoutMs) {
        // Request that expects a reply; the packet already holds the registered completion id, so
        // it must be executed once.
        this.m_Packet = packet;
        this.m_CompletionHandler = completionHandler;
        this.m_Connection = connection;
        this.m_RICH = rich;
        this.m_nTimeoutMs = nTimeoutMs;
    }

    /// <summary>
    /// get a packet inserter to add data into the packet of the remote invocation request
    /// the data will be send along the request
    /// 
    /// </summary>
    /// <returns> packet inserter for the requests packet </returns>
    public IPacketInserter getPacketInserter() {
        return this.m_Packet.PacketInserter;
    }

    // IRemoteRequest implementation:

    public void execute() {
        this.m_Connection.enqueue(this.m_Packet);
        // Enqueue comes first so the reply can arrive at all; this call then blocks the caller
        // until reply, error or timeout.
        this.m_RICH.executeCompletion(this.m_CompletionHandler, this.m_nTimeoutMs);
    }
	}
}
