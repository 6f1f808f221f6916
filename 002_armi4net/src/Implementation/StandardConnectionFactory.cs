namespace armi4net.Implementation {

  /// <summary>
  /// standard connction factory which creates a dispatch channel followed by a handshake.
  /// </summary>
  /// <seealso cref= ConnectionHandshakeBase#onHandleResult </seealso>
  /// <seealso cref= ConnectionHandshakeBase#onTimeout </seealso>
  internal class StandardConnectionFactory : IConnectionFactory {

      // members
      /// <summary>classname for logging purposes</summary>
      private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary> The <code>ConnectionStore</code> to use for availability and will be used for adding the created chanel </summary>
    private readonly ConnectionStore m_ConnectionStore;

    /// <summary>
    /// Builds a new Connection for the negotiated protocol and registers it in the store.
    /// </summary>
    internal StandardConnectionFactory(ConnectionStore aThis) {
      m_ConnectionStore = aThis;
    }

    // IConnectionFactory implementation:

    public IBaseConnection createConnection(IChannel remoteChannel, bool bPassiveConnection, string strPacketProtocol, string strResource) {
        if (logger.IsDebugEnabled) {
            logger.Debug("createConnection");
        }
        IPacketProtocol packetProtocol = m_ConnectionStore.getPacketProtocol(strPacketProtocol);
        // Null is returned when the protocol name is not registered in the store; the caller then
        // keeps the channel's current handler.
        if (packetProtocol == null) {
            // as a condition can only be (ab)used in one thread this shouldn't occur, provided list doesn't change
            if (logger.IsWarnEnabled) {
                logger.Warn("packetProtocol '" + strPacketProtocol + "' is no longer available");
            }
            return null;
        }

        // create the connection...
        IBaseConnection newConnection = new Connection(m_ConnectionStore, bPassiveConnection, remoteChannel, packetProtocol, strResource);
        // store the new connection, so that later request for another connection with
        // the same communication characteristic will return this one (more efficient).
        m_ConnectionStore.storeConnection(newConnection);

        return newConnection;
    }
  }

}
