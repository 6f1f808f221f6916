using System.Collections.Generic;

namespace armi4net.Implementation {

  /// <summary>
  /// this object handles the handshake procedure of a dispatch channel operated by it's <code>ConnectionHandshake</code>
  /// thread. it does the handshake procedure depending on the arriving/departing handshake messages handled by the thread
  /// raised by a specific <code>ChannelHandler</code> plugin depending on the transportationi medium used.
  /// </summary>
  /// <seealso cref= IChannel </seealso>
  internal class PassiveConnectionHandshake : ConnectionHandshakeBase {

    // members
    /// <summary>classname for logging purposes</summary>
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>the operating thread </summary>
    private readonly ConnectionHandshakeThread m_Thread;

    /// <summary>the channel the handshake is for </summary>
    private readonly IChannel m_Channel;

    /// <summary>specification for creating the new <code>DispatchChannel</code> </summary>
    private IConnectionFactory m_ConnectionFactory ;

    /// <summary>forwarding argument to the <code>DispatchChannel</code> constructor </summary>
    private string m_strPacketProtocol;

    /// <summary>forwarding argument to the <code>DispatchChannel</code> constructor </summary>
    private string m_strResource;

    /// <summary>
    /// Server side of the handshake: incoming requests are handed to the handshake thread, which
    /// later completes them with a result.
    /// </summary>
    internal PassiveConnectionHandshake(IChannel newChannel, ConnectionHandshakeThread handshakeThread) {
      m_Channel = newChannel;
      m_Thread = handshakeThread;
    }

    /// <summary>
    /// get the <code>Channel</code> the handshake is for
    /// 
    /// </summary>
    /// <returns> the channel </returns>
    internal IChannel getChannel() {
        return m_Channel;
    }

    /// <summary>
    /// called from another thread (normally the connection thread) to complete the  handshake by sending the response
    /// </summary>
    /// <param name="connectionFactory"> factory to create the new dispatch channel </param>
    /// <param name="strPacketProtocol"> defines the encoding to use with the new dispatch channel </param>
    /// <param name="strResource"> resource to connect to (for forwarding) </param>
    internal void completeUseConnection(IConnectionFactory connectionFactory, string strPacketProtocol, string strResource) {
        if (logger.IsDebugEnabled) {
            logger.Debug("completeUseConnection");
        }
        // m_Lock comes from the base class; holding it while setting the fields and sending keeps
        // onSendResultComplete from seeing a half-set factory, protocol and resource.
        m_Lock.Lock();
      try {

        // These fields must be set before sendResult, because onSendResultComplete reads them to
        // build the connection.
        m_ConnectionFactory = connectionFactory;
        m_strPacketProtocol = strPacketProtocol;
        m_strResource = strResource;

         sendResult(new ResourceResult(ResourceResult.Codes.NoError, strPacketProtocol));
      } finally {
        m_Lock.Unlock();
      }
    }

    /// <summary>
    /// called from another thread (normally the connection thread) to complete the  handshake by sending the response
    /// </summary>
    internal void completeDisconnect(ResourceResult r) {
        if (logger.IsDebugEnabled) {
            logger.Debug("completeDisconnect");
        }
        m_Lock.Lock();
      try {

        // No factory is set on this path, so onSendResultComplete creates no connection.
        sendResult(r);

      } finally {
        m_Lock.Unlock();
      }
    }

    // ConnectionHandshakeBase implementation:

    // called after sending the result
    protected override void onSendResultComplete() {
        if (logger.IsDebugEnabled) {
            logger.Debug("onSendResultComplete");
        }

        // A null factory means the handshake was rejected or disconnected; the channel keeps its
        // current handler.
        if (m_ConnectionFactory != null) {
            // factory exists, so the connection was accepted
          IBaseConnection newConnection = m_ConnectionFactory.createConnection(m_Channel, true, m_strPacketProtocol, m_strResource);

          // A null connection, for example when the chosen packet protocol is no longer available,
          // leaves the channel handler unchanged.
          if (newConnection != null) {
            // set the dispatch channel as the new handler of the channel
            m_Channel.ChannelHandler = newConnection;
            // now the dispatch channel will be operated
          }
        }
    }

    // called after the handshake completed successfully
    protected override void onHandleResult(ResourceResult result) {
        if (logger.IsDebugEnabled) {
            logger.Debug("onHandleResult");
        }
        if (logger.IsWarnEnabled) {
            // A passive side only answers requests, so a result arriving here is logged and
            // ignored.
            logger.Warn("not handling result: " + result.nCode + " : '" + result.strData + "'");
        }
    }

    // called if the handshake request arrived
    protected override void onHandleRequest(string strResource, List<string> listEncoding) {
        if (logger.IsDebugEnabled) {
            logger.Debug("onHandleRequest");
        }
        // The request is resolved on the handshake thread; that thread later calls
        // completeUseConnection or completeDisconnect.
        m_Thread.queueRequest(this, strResource, listEncoding);
    }
  }
}
