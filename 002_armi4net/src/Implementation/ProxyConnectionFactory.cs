namespace armi4net.Implementation {

  /// <summary>
  /// this connection factory just provides a existing dispatch channel, instead of creating a new one.
  /// </summary>
  /// <seealso cref= ConnectionHandshakeBase#onHandleResult </seealso>
  /// <seealso cref= ConnectionHandshakeBase#onTimeout </seealso>
  internal class ProxyConnectionFactory : IConnectionFactory {

    // members
    /// <summary>classname for logging purposes</summary>
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary> a existing <code>DispatchChannel</code> to handle the channel with </summary>
    private readonly ForwardConnection m_ForwardConnection;

    /// <summary>
    /// Returns the same existing forward connection for every call, so a redirected channel is
    /// served by that connection instead of a new one.
    /// </summary>
    internal ProxyConnectionFactory(ForwardConnection peer) {
      m_ForwardConnection = peer;
    }

    // IConnectionFactory implementation:

    public IBaseConnection createConnection(IChannel remoteChannel, bool bPassiveConnection, string strPacketProtocol, string strResource) {
      if (logger.IsDebugEnabled) {
        logger.Debug("createConnection('" + remoteChannel.RemoteURI + "', '" + strPacketProtocol + "', '" + strResource + "')");
      }
      // The channel and protocol arguments are ignored apart from logging.
      return m_ForwardConnection;
    }
  }
}
