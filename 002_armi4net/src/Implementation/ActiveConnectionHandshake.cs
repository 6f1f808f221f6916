/*
 * Drives the requesting side of a connection handshake. negotiateConnection sends a resource
 * request, then blocks on the lock and condition from the base class until onHandleResult stores a
 * result and signals, or until the configured connect timeout passes. On a COMPLETED result, the
 * connection factory builds a connection for the channel and installs it as the channel's handler.
 * A result that arrives after the wait was abandoned is ignored, and an incoming request is turned
 * into an internal error result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Spring.Threading.Locks;
using System.Threading;
using System.Runtime.CompilerServices;

namespace armi4net.Implementation
{
  class ActiveConnectionHandshake : ConnectionHandshakeBase
  {
    private IConfig m_Config;
    private IChannel m_Channel;
    private IConnectionFactory m_ConnectionFactory;
    /// <summary>
    /// Set once onHandleResult has stored a result; it ends the wait loop in negotiateConnection.
    /// </summary>
    private bool m_bResultReceived;
    /// <summary>
    /// Set when negotiateConnection gives up waiting, so a late result is dropped instead of
    /// replacing the timeout result already returned to the caller.
    /// </summary>
    private bool m_bWaitAbandoned;
    private ResourceResult m_Result;
    private string m_strResource;

    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ActiveConnectionHandshake(IConfig config)
    {
      m_Config = config;
      m_bResultReceived = false;
      m_bWaitAbandoned = false;
      m_Result = new ResourceResult();
    }
  
    internal ResourceResult negotiateConnection(IChannel channel, IConnectionFactory connectionFactory, string strResource, List<string> listAvailableEncodings)
    {
      if (logger.IsDebugEnabled)
        logger.DebugFormat("negotiateConnection('{0}', '{1}' )", channel, strResource);
      
      m_Lock.Lock();
      try
      {
        // ConnectTimeout is read as milliseconds; for example, 5000 gives a deadline five seconds
        // after the request is sent.
        TimeSpan timeOut = TimeSpan.FromMilliseconds(m_Config.ConnectTimeout);

        m_Channel = channel;
        m_ConnectionFactory = connectionFactory;
        m_strResource = strResource;

        sendRequest(m_strResource, listAvailableEncodings);

        // block until signalled or timeout expires
        DateTime timeout = DateTime.Now + timeOut;
        try
        {
          // AwaitUntil returns false once the deadline passes, which ends the loop; the flag is
          // checked again after every wakeup, so a wakeup without a result keeps waiting.
          do
          {
          } while (!m_bResultReceived && m_Cond.AwaitUntil(timeout));
        }
        catch (ThreadInterruptedException e)
        {
          if (logger.IsErrorEnabled)
            logger.Error("ThreadInterruptedException : " + e.Message);
        }

        // No result means either the deadline passed or the wait was interrupted; both cases
        // return CONN_ESTAB_FAIL.
        if (!m_bResultReceived)
        {
          // prepare what to return in case the result is delivered later, it should be discarded as it is too late
          m_bWaitAbandoned = true;

          m_Result.nCode = (int)resultCode.CONN_ESTAB_FAIL;
          m_Result.strData = "timeout expired";
        }
      }
      finally
      {
        m_Lock.Unlock();
      }

      return m_Result;
    }

    protected override void onSendResultComplete()
    {
    }

    protected override void onHandleResult(ResourceResult result)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("onHandleResult");

      if (m_bWaitAbandoned)
        return;

      m_Result = result;
      int nResultCode = m_Result.nCode;

      // Any other code is only stored and signalled, so the caller sees the failure code and data
      // from the peer.
      if (nResultCode == (int) resultCode.COMPLETED)
      {
        // connection succeeded;
        IBaseConnection newConnection = (IBaseConnection) m_ConnectionFactory.createConnection(m_Channel, false, m_Result.strData, m_strResource);

        if (newConnection != null)
        {
          m_Channel.ChannelHandler = newConnection;
        }
      }

      // we don't refer to the Channel any longer;
      m_Channel = null;

      m_bResultReceived = true;
      m_Cond.Signal();
    }

    /// <summary>
    /// The active side only expects results, so a request from the peer ends the handshake as an
    /// INTERNAL_ERROR result.
    /// </summary>
    protected override void onHandleRequest(string strResource, List<string> listEncoding)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("onHandleRequest");

      // this is unexpected - handle it as an internal error result
      onHandleResult(new ResourceResult((int)resultCode.INTERNAL_ERROR, "unexpected request"));
    }
  }
}
