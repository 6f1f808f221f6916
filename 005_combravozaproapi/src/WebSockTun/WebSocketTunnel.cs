using log4net;
using Spring.Threading;
using Spring.Threading.Locks;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using WebSocketSharp;

namespace com.bravoza.pro.api.WebSockTun
{
    class WebSocketTunnel : IWebSocketTunnel
    {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WebSocketTunnel() 
        {
            wsClient = null;
            listener = null;
            tcpClient = null;
            m_usSelectDelay = 20000; // micro-seconds, so 20 ms
            m_Thread = null;
            listenUri = "";
            m_bKeepRunning = false;
            // Fair lock (true): waiting threads acquire it in arrival order. Because the worker
            // re-locks after every Select, fairness lets stop and the WebSocket handlers get in
            // between iterations.
            m_Lock = new ReentrantLock(true);
	    }

        public string start(string webSocketUri)
        {
            logger.Info("start '" + webSocketUri + "'");

            // A malformed URI throws here, before any state is touched, so nothing needs cleaning
            // up.
            Uri wsURI = new Uri(webSocketUri);
            if (wsURI.PathAndQuery.IsNullOrEmpty() || (wsURI.PathAndQuery.Length == 1))
            {
                // make sure there is path
                wsURI = new Uri(webSocketUri + "/ws-proxy/backend");
            }

            // The flag lets the finally block tell a completed setup from an exception part way
            // through. In the failure case, a connected WebSocket or bound listener is torn down
            // by stopImpl, which re-acquires the lock itself.
            bool success = false;
            m_Lock.Lock();
            try
            {
                wsClient = new WebSocket(wsURI.ToString());
	            wsClient.OnMessage += wsClient_OnMessage;
                wsClient.OnError += wsClient_OnError;
                wsClient.OnClose += wsClient_OnClose;

                // suppress log from websocket, we will do that in our own
                wsClient.Log.Output = delegate (LogData dummy1, string dummy2 ){ return; };

                wsClient.Connect(); // Note: call to this method raises the wsClient.OnOpen event

                string localIP = "127.0.0.1";
                IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(localIP), 0 ); // port 0 picks any port

                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.Bind(iPEndPoint);
                int listenPort = ((IPEndPoint)listener.LocalEndPoint).Port;
                listenUri = "tcp://" + localIP + ":" + listenPort;
                // Backlog of 1, because only one client is ever used; further connections are
                // accepted and closed in onTcpAccept.
                listener.Listen(1);

                // Set before the thread starts so run's loop condition holds on its first check,
                // together with the non-null listener and wsClient set above.
                m_bKeepRunning = true;
                m_Thread = new Thread(new ThreadStart(run));
                m_Thread.Start();
                success = true;
            }
            finally
            {
                m_Lock.Unlock();
                if (!success)
                {
                    stopImpl();
                }
            }

            // Reached only on success; on failure the exception propagates after the cleanup in
            // finally.
            return listenUri;
        }

        public void stop()
        {
            stopImpl();
        }

        void stopImpl()
        {
            m_Lock.Lock();
            try
            {
                // Clearing the flag makes the worker leave its loop once its current Select
                // returns, at most about m_usSelectDelay later.
                m_bKeepRunning = false;

                if ((null != wsClient) && wsClient.IsAlive)
                {
                    wsClient.Close();
	                wsClient = null;
                }
                if (null != listener && listener.IsBound)
                {
                    listener.Close();
                    listener = null;
                }
            }
            finally
            {
                m_Lock.Unlock();
            }

            // Join runs after the lock is released, because the worker must re-acquire the lock
            // after Select to see the cleared flag and exit; joining while holding it would block
            // both threads.
            if (null != m_Thread)
            {
                m_Thread.Join();
                m_Thread = null;
            }
        }

        /// <summary>
        /// Worker loop; runs under m_Lock except during Select, and exits when the flag is cleared
        /// or tearDown nulls the listener or WebSocket.
        /// </summary>
        void run()
        {
            // http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.select.aspx
            ArrayList checkRead = new ArrayList();
            ArrayList checkWrite = new ArrayList();
            ArrayList checkError = new ArrayList();

            m_Lock.Lock();
            try
            {
                while ( m_bKeepRunning && (null != listener) && (null != wsClient) )
                {
                    // Select removes non-ready sockets from the lists it is given, so they are
                    // rebuilt on every pass.
                    checkRead.Clear();
                    checkWrite.Clear();
                    checkError.Clear();

                    checkRead.Add(listener);
                    checkError.Add(listener);

                    // The TCP client is watched only once one has been accepted.
                    if (null != tcpClient)
                    {
                        checkRead.Add(tcpClient);
                        checkError.Add(tcpClient);
                    }

                    // The lock is released for the blocking wait so stop and the WebSocket
                    // handlers can change state meanwhile.
                    m_Lock.Unlock();
                    try
                    {
                        Socket.Select(checkRead, checkWrite, checkError, m_usSelectDelay);
                    }
                    catch (Exception e)
                    {
                        // A failed Select is only logged; the loop condition is then re-checked
                        // under the lock.
                        logger.Error("select: ", e);
                    }
                    finally
                    {
                        m_Lock.Lock();
                    }


                    // The fields may have been replaced or nulled while the lock was released, so
                    // each reported socket is compared with the current fields and stale entries
                    // match neither.
                    try
                    {
                        // Errors are handled before reads, so a socket in error is torn down
                        // before any read is attempted on it.
                        foreach (Socket socket in checkError)
                        {
                            if (socket == listener)
                            {
                                onListenError();
                            }
                            else if (socket == tcpClient)
                            {
                                onTcpError();
                            }
                        }

                        foreach (Socket socket in checkRead)
                        {
                            if (socket == listener)
                            {
                                onTcpAccept();
                            }
                            else if (socket == tcpClient)
                            {
                                onTcpRead();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from the handlers, such as a socket error rethrown by
                        // onTcpRead, closes everything and notifies the WebSocket, which ends the
                        // loop.
                        tearDown(e.Message, true);
                    }
                }
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Receives without blocking into the shared 1 MB buffer and forwards exactly the bytes
        /// received.
        /// </summary>
        void onTcpRead()
        {
            int size = -1;
            int bufferSize = SocketBufferSize;
            try
            {
                // Example: if 300 bytes arrive, a new 300-byte array is copied out and sent as one
                // binary frame.
                size = tcpClient.Receive(tcpRecvBuffer, 0, bufferSize, SocketFlags.None);
                if (size > 0)
                {
                    byte[] bytes = new byte[size];
                    Array.Copy(tcpRecvBuffer, bytes, size);
                    wsClient.Send( bytes );
                }
                else if (0 == size)
                {
                    // A zero-byte receive means the peer closed the connection.
                    tearDown( "The socket was closed", true);
                }
            }
            catch (SocketException e)
            {
                // The socket is non-blocking, so WouldBlock just means no data this pass and is
                // not an error.
                if (SocketError.WouldBlock == e.SocketErrorCode)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("read: SocketException WSAEWOULDBLOCK : " + e.Message);
                    }

                    return;
                }

                if (logger.IsErrorEnabled)
                {
                    logger.Error("read: SocketException [" + e.ErrorCode + "] : " + e.Message);
                }
                // Other socket errors reach run's catch, which calls tearDown.
                throw e;
            }
        }

        /// <summary>
        /// Writes the whole buffer, resuming after each partial send. Example: 10000 bytes where
        /// the first Send takes 6000 leaves length 4000 and the next call starts at offset 6000.
        /// </summary>
        void tcpSend(byte[] buffer)
        {
            int sent = 0;
            int sent_this_time = 0;
            int length = buffer.Length;
            while (0 < length)
            {
                try
                {
                    sent_this_time = tcpClient.Send(buffer, sent, length, SocketFlags.None);

                    length -= sent_this_time;
                    sent += sent_this_time;
                }
                catch (SocketException e)
                {
                    // WouldBlock from the non-blocking socket is retried on the next iteration
                    // after the 1 ms sleep; other errors propagate to wsClient_OnMessage.
                    if (SocketError.WouldBlock == e.SocketErrorCode)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("send: SocketException WSAEWOULDBLOCK : " + e.Message);
                        }
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error("read: SocketException [" + e.ErrorCode + "] : " + e.Message);
                        }
                        throw e;
                    }
                }
                Thread.Sleep(1);
            }
        }

        void onTcpAccept()
        {
            // Called only when Select reports the listener readable, so Accept returns without
            // waiting.
            Socket s = listener.Accept();

            if (null == tcpClient)
            {
                // Only the first client is kept. Later ones are closed right away, so they do not
                // sit in the backlog.
                tcpClient = s;
                tcpClient.NoDelay = true;           // do not wait for more bytes
                tcpClient.Blocking = false;         // We need to return from Receive() with WSAEWOULDBLOCK
                // Matches the size of tcpRecvBuffer so a single Receive can take a full socket
                // buffer.
                tcpClient.ReceiveBufferSize = SocketBufferSize;
                tcpClient.SendBufferSize = SocketBufferSize;
            }
            else
            {
                s.Close();
            }
        }

        void onTcpError()
        {
            tearDown("Error on TCP socket", true);
        }

        void onListenError()
        {
            tearDown("Error on TCP listen-socket", true);
        }

        /// <summary>
        /// Only binary frames are forwarded to TCP; text frames are warned about and pings are only
        /// logged.
        /// </summary>
        void wsClient_OnMessage(object sender, MessageEventArgs e)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("wsClient_OnMessage");
            }
            if (e.IsBinary)
            {
                try
                {
                    tcpSend(e.RawData);
                }
                catch (Exception exc)
                {
                    // Caught here because an exception escaping an event handler would go to the
                    // WebSocket library rather than to this class.
                    logger.Error("wsClient_OnMessage: exception: " + exc.Message);
                }
            }
            else if (e.IsText)
            {
                logger.Warn("wsClient_OnMessage: received a text message");
            }
            else if (e.IsPing)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("wsClient_OnMessage: received a ping");
                }
            }
        }

        void wsClient_OnClose(object sender, CloseEventArgs e)
        {
            // Locked because tearDown changes fields the worker reads; false because the WebSocket
            // is already closing or failing and needs no close frame.
            m_Lock.Lock();
            try
            {
	            tearDown( e.Reason, false );
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        void wsClient_OnError(object sender, ErrorEventArgs e)
        {
            m_Lock.Lock();
            try
            {
	            tearDown( e.Message, false );
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Closes the WebSocket, client and listener and clears the run flag. Callers hold m_Lock:
        /// run calls it inside its locked region, and the WebSocket handlers lock first. Each field
        /// is null-checked and nulled, so repeated calls close each resource once.
        /// </summary>
        void tearDown(string msg, bool notifyWebSocket)
        {
	        logger.Info("tearDown: " + msg);
            if (null != wsClient)
            {
                if (notifyWebSocket)
                {
                    // Sends an abnormal close status with the message as reason, so the server
                    // learns why the tunnel ended.
                    wsClient.Close(CloseStatusCode.Abnormal, msg);
                }
	            wsClient = null;
            }
            if (null != tcpClient)
            {
                tcpClient.Close();
                tcpClient = null;
            }
            if (null != listener)
            {
                listener.Close();
                listener = null;
            }
	        // The worker's loop condition also fails on the nulled listener and WebSocket, so it
	        // exits on its next check.
	        m_bKeepRunning = false;
        }

        WebSocket wsClient;
        Socket listener;
        Socket tcpClient;
        string listenUri;

        Thread m_Thread;
        /// <summary>
        /// Timeout in microseconds, the unit Socket.Select expects.
        /// </summary>
        int m_usSelectDelay;
        bool m_bKeepRunning;
        ILock m_Lock;

        const int SocketBufferSize = 1024 * 1024; // 1 MB
        /// <summary>
        /// Reused for every receive and touched only by the worker thread; onTcpRead copies from it
        /// before sending.
        /// </summary>
        byte[] tcpRecvBuffer = new byte[SocketBufferSize];
    }
}
