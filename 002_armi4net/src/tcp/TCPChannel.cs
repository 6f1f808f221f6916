/*
 * Adapts one connected TCP socket to the channel abstraction. It is both the reactor subscriber
 * for that socket and the read and write stream handed to its channel handler. The reactor reads
 * InterestingEvents, which adds Write only while the handler has data queued, and then calls
 * doActivatedEvents. That method detects closes and resets with a one-byte peek before forwarding
 * to the handler's onRead, onWrite, onClose or onError. The read and send methods turn a
 * would-block socket error into a return of 0 and rethrow other socket errors; their ByteBuffer
 * overloads also advance the buffer position.
 */
using System;
using System.Net;
using System.Net.Sockets;
using log4net;

using armi4net.net;

namespace armi4net.tcp
{
    class TCPChannel : IChannel, ISelectEventSubscriber, IReadDataStream, IWriteDataStream
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Socket m_Socket;
        private SelectReactor m_SelectReactor;
        /// <summary>
        /// InterestingEvents and doActivatedEvents both dereference this handler, so it must be
        /// assigned before the reactor starts polling the channel.
        /// </summary>
        private IChannelHandler m_ChannelHandler;
        /// <summary>
        /// Both URIs are computed once from the socket endpoints, so LocalURI and RemoteURI still
        /// answer after the socket is closed.
        /// </summary>
        private URI m_LocalUri;
        private URI m_RemoteUri;

        // arrays which are allocated when needed
        private byte[] m_PeekArray;

        internal TCPChannel(Socket socket)
        {
            m_Socket = socket;
            // The casts assume an IP socket that is already connected or accepted, which both
            // creators in this document provide.
            m_LocalUri = Tools.EndPoint2Uri((IPEndPoint)socket.LocalEndPoint);
            m_RemoteUri = Tools.EndPoint2Uri((IPEndPoint)socket.RemoteEndPoint);
            // One-byte scratch buffer reused by every peek in doActivatedEvents, so a read event
            // costs no allocation.
            m_PeekArray = new byte[1];
        }

        // <summary>
        // <see cref="IChannel.LocalURI"/>
        // </summary>
        public string LocalURI
        {
            get
            {
                return m_LocalUri.ToString();
            }
        }

        // <summary>
        // <see cref="IChannel.RemoteURI"/>
        // </summary>
        public string RemoteURI
        {
            get
            {
                return m_RemoteUri.ToString();
            }
        }

        public override string ToString()
        {
            return LocalURI + " <=> " + RemoteURI;
        }

        // <summary>
        // <see cref="IChannel.close"/>
        // </summary>
        public void close()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("close");
            }

            // The channel is removed from the reactor first, then the socket is closed; a failure
            // inside Socket.Close is only logged and does not reach the caller.
            m_SelectReactor.unregisterSubscriber(this);
            try
            {
                m_Socket.Close();
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("close: ", e);
                }
            }
        }

        // <summary>
        // <see cref="IChannel.WriteDataStream"/>
        // </summary>
        public IWriteDataStream WriteDataStream
        {
            get
            {
                return this;
            }
        }

        // <summary>
        // <see cref="IChannel.ChannelHandler"/>
        // </summary>
        public IChannelHandler ChannelHandler
        {
            get
            {
                return m_ChannelHandler;
            }
            set
            {
                m_ChannelHandler = value;
            }
        }

        // <summary>
        // <see cref="ISelectEventSubscriber.Socket"/>
        // </summary>
        public Socket Socket
        {
            get
            {
                return m_Socket;
            }
        }

        // <summary>
        // <see cref="ISelectEventSubscriber.Reactor"/>
        // </summary>
        public SelectReactor Reactor
        {
            get
            {
                return m_SelectReactor;
            }
            set
            {
                m_SelectReactor = value;
            }
        }

        // <summary>
        // <see cref="ISelectEventSubscriber.InterestingEvents"/>
        // </summary>
        public int InterestingEvents
        {
            get
            {
                // A connected socket with free send-buffer space is writable almost all the time,
                // so Write is requested only while output is pending.
                if (m_ChannelHandler.hasDataToWrite == true)
                {
                    return SelectEvent.Read | SelectEvent.Write;
                }
                else
                {
                    return SelectEvent.Read;
                }
            }
        }

        // <summary>
        // <see cref="ISelectEventSubscriber.doActivatedEvents"/>
        // </summary>
        public bool doActivatedEvents(int activatedEvents)
        {
            // Read takes priority: when Read and Write are both set, only the read path runs this
            // round, and Write is served only when Read is absent.
            if ((activatedEvents & SelectEvent.Read) != 0)
            {
                // Peek leaves the byte in the socket for onRead. A result of 0 on a readable
                // socket means the peer closed the connection; a reset one throws.
                int peeked;
                try
                {
                    peeked = m_Socket.Receive(m_PeekArray, SocketFlags.Peek);
                }
                catch (SocketException)
                {
                    m_ChannelHandler.onError();
                    return false;
                }
                if (peeked > 0)
                {
                    // The peeked byte is still in the socket, so the handler sees the complete
                    // data through the read methods below.
                    m_ChannelHandler.onRead(this);
                }
                else
                {
                    m_ChannelHandler.onClose();
                    return false;
                }
                return true;
            }
            if ((activatedEvents & SelectEvent.Write) != 0)
            {
                m_ChannelHandler.onWrite(this);
                return true;
            }
            // Reached when neither Read nor Write is set, for example an Error-only activation;
            // nothing is forwarded to the handler.
            return false;
        }

        // <summary>
        // <see cref="IReadDataStream.read"/>
        // </summary>
        public int read(byte[] buffer, int offset, int length)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("read");
            }

            // The initial -1 is never returned: Receive either assigns a count or throws, and the
            // catch then returns 0 or rethrows.
            int result = -1;
            try
            {
                // On a non-blocking socket this returns the bytes already queued, up to length,
                // which is not necessarily length itself.
                result = m_Socket.Receive(buffer, offset, length, SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                int errorCode = e.ErrorCode;
                // WouldBlock (WSAEWOULDBLOCK, EAGAIN): on a non-blocking socket no data is ready yet, so 0 is
                // returned instead of an error.
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    // WSAEWOULDBLOCK
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("read: SocketException WSAEWOULDBLOCK : " + e.Message);
                    }
                    errorCode = 0;
                    return errorCode;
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
            return result;
        }

        // <summary>
        // <see cref="IReadDataStream.read"/>
        // </summary>
        public int read(ByteBuffer buffer)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("read");
            }

            int result = -1;
            try
            {
                // Receives into the free region between Position and Limit; for example, with
                // Position 10 and Limit 64, at most 54 bytes arrive, written from index 10.
                result = m_Socket.Receive(buffer.Array, buffer.Position, buffer.Remaining, SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                int errorCode = e.ErrorCode;
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    // WSAEWOULDBLOCK
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("read: SocketException WSAEWOULDBLOCK : " + e.Message);
                    }
                    errorCode = 0;
                    return errorCode;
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

            // Update Position in buffer
            if (result > 0)
            {
                // Advancing Position makes the next read append after the new bytes: receiving 20
                // bytes moves Position from 10 to 30, which never passes Limit because Remaining
                // bounded the receive.
                buffer.Position += result;
            }

            return result;
        }

        // <summary>
        // <see cref="IWriteDataStream.send"/>
        // </summary>
        public int send(byte[] buffer, int offset, int length)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("send");
            }

            int result = -1;
            try
            {
                // A non-blocking Send may accept fewer than length bytes; the returned count tells
                // the caller how much was taken and what is left to resend.
                result = m_Socket.Send(buffer, offset, length, SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                int errorCode = e.ErrorCode;
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    // WSAEWOULDBLOCK
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("send: SocketException WSAEWOULDBLOCK : " + e.Message);
                    }
                    errorCode = 0;
                    // A full send buffer yields 0 instead of an exception, so the caller can retry
                    // on a later Write event.
                    return errorCode;
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("send: SocketException [" + e.ErrorCode + "] : " + e.Message);
                    }
                    throw e;
                }
            }
            return result;
        }

        // <summary>
        // <see cref="IWriteDataStream.send"/>
        // </summary>
        public int send(ByteBuffer buffer)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("send");
            }

            int result = -1;
            try
            {
                // Sends the unread region from Position to Limit, as left by a flipped buffer;
                // Position 0 and Limit 100 offer 100 bytes.
                result = m_Socket.Send(buffer.Array, buffer.Position, buffer.Remaining, SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                int errorCode = e.ErrorCode;
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {
                    // WSAEWOULDBLOCK
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("send: SocketException WSAEWOULDBLOCK : " + e.Message);
                    }
                    errorCode = 0;
                    return errorCode;
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("send: SocketException [" + e.ErrorCode + "] : " + e.Message);
                    }
                    throw e;
                }
            }

            // Update Position in buffer
            if (result > 0)
            {
                // Afterwards Remaining equals what is still unsent: if 60 of 100 bytes go out,
                // Position becomes 60 and Remaining 40, so the same buffer can simply be passed
                // again.
                buffer.Position += result;
            }

            return result;
        }
    }
}
