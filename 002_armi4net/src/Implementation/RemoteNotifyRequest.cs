namespace armi4net.Implementation {

	/// <summary>
	/// defines a request being a remote invocation that does not return a value. </summary>
	/// <seealso cref= RemoteObject#createRequest </seealso>
	internal class RemoteNotifyRequest : IRemoteRequest {

    /// <summary> the <code>Packet</code> which has to be send to perform the remote invocation </summary>
    private readonly IPacket m_Packet;

    /// <summary> the <code>Connection</code> to send the <code>Packet</code> with </summary>
    private readonly Connection m_Connection;

    /// <summary> constructor for an async request</summary>
    /// <param name="packet"> packet to send </param>
    /// <param name="connection"> connection to send the packet how </param>
    internal RemoteNotifyRequest(IPacket packet, Connection connection) {
        // Fire-and-forget request: it has no completion id and no reply, so send errors are only
        // logged.
        this.m_Packet = packet;
        this.m_Connection = connection;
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

    public void execute() {
        try {
            // Exceptions are swallowed, so the caller never learns that a notify was not sent.
            this.m_Connection.enqueue(this.m_Packet);
        } catch (System.Exception e) {
            if (logger.IsWarnEnabled) {
                logger.Warn("execute: ignore exception:", e);
            }
        }
    }

    // members
    /// <summary>classname for logging purposes</summary>
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
