/*
 * Turns a listening TCP socket into a reactor subscriber that accepts incoming connections. On
 * each read event it accepts one connection and sets it to no-delay, non-blocking mode with the
 * configured buffer sizes. It then wraps the connection in a TCPChannel and lets the channel
 * acceptor decide. A returned handler is attached and the channel is registered with the same
 * reactor, while a null handler closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using log4net;

using armi4net.net;

namespace armi4net.tcp
{
    class TCPChannelServer : IChannelServer, ISelectEventSubscriber
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Socket m_Socket;
        private IChannelAcceptor m_ChannelAcceptor;
        private IConfig m_Config;
        private SelectReactor m_SelectReactor;
        private URI m_LocalUri;

        internal TCPChannelServer(Socket socket, IChannelAcceptor channelAcceptor, IConfig config)
        {
            m_Socket = socket;
            m_ChannelAcceptor = channelAcceptor;
            m_Config = config;
            // Computed once from the bound local endpoint, so LocalURI keeps answering after
            // close.
            m_LocalUri = Tools.EndPoint2Uri((IPEndPoint)socket.LocalEndPoint, true);
        }

        // <summary>
        // <see cref="IChannelServer.LocalURI"/>
        // </summary>
        public string LocalURI
        {
            get
            {
                return m_LocalUri.ToString();
            }
        }

        // <summary>
        // <see cref="IChannelServer.close"/>
        // </summary>
        public void close()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("close");
            }

            // Unregisters before closing the listening socket; a failure in Socket.Close is only
            // logged.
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

        //<summary>
        //<see cref="ISelectEventSubscriber.InterestingEvents"/>
        //</summary>
        public int InterestingEvents
        {
            get
            {
                return SelectEvent.Read;
            }
        }

        //<summary>
        //<see cref="ISelectEventSubscriber.doActivatedEvents"/>
        //</summary>
        public bool doActivatedEvents(int activatedEvents)
        {
            //
            // Check if we have a nice Open event
            //
            if ((activatedEvents & SelectEvent.Read) == SelectEvent.Read)
            {
                try
                {
                    // The listening socket is non-blocking, so if no connection is pending, Accept
                    // throws, and the catch below logs it and returns false.
                    Socket socket = m_Socket.Accept();

                    socket.NoDelay = true;
                    // Non-blocking mode lets TCPChannel's reads and sends return 0 on would-block
                    // instead of stalling the reactor thread.
                    socket.Blocking = false;
                    socket.ReceiveBufferSize = this.m_Config.SocketBufferSize;
                    socket.SendBufferSize = this.m_Config.SocketBufferSize;

                    accept(socket);

                    return true;
                }
                catch (Exception e)
                {
                    // Any failure in accepting, configuring or handing off a connection is logged
                    // and reported as false; the listening socket stays registered.
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("doActivatedEvents: ", e);
                    }
                }
            }
            return false;
        }

        private void accept(Socket clientSocket)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("accept '" + clientSocket + "'");
            }

            // The channel exists before the acceptor sees it, so the acceptor can inspect its
            // local and remote URIs when choosing a handler.
            TCPChannel channel = new TCPChannel(clientSocket);
            IChannelHandler channelHandler = m_ChannelAcceptor.accept(channel);
            if (channelHandler != null)
            {
                // The handler is set before registration because InterestingEvents and
                // doActivatedEvents dereference it as soon as the reactor polls the channel.
                channel.ChannelHandler = channelHandler;
                // must come after channelHandler assignement to channel
                m_SelectReactor.registerSubscriber(channel);
            }
            else
            {
                // channel not accepted
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("not-accept '" + clientSocket + "', closing socket");
                }
                // A rejected connection is closed without ever being registered, so the reactor
                // never selects on it.
                clientSocket.Close();
            }
        }
    }
}
