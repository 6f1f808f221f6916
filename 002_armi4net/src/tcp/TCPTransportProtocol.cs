/*
 * Implements the "tcp" transport: it parses a URI into an endpoint and either opens an outgoing
 * channel or starts a listening channel server. Both paths create the socket and set no-delay,
 * non-blocking mode and the configured buffer sizes. Each then wraps the socket and registers the
 * wrapper with the shared reactor, which drives all further I/O.
 */
using System.Net;
using System.Net.Sockets;
using log4net;

using armi4net.net;

namespace armi4net.tcp
{
    internal class TCPTransportProtocol : ITransportProtocol
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private SelectReactor m_SocketReactor;
        private IConfig m_Config;

        /// <summary>
        /// creates the tcp transport protocol
        /// </summary>
        /// <param name="socketReactor"></param>
        /// <param name="config"></param>
        public TCPTransportProtocol(SelectReactor socketReactor, IConfig config)
        {
            m_SocketReactor = socketReactor;
            m_Config = config;
        }

        /// <summary>
        /// <see cref="ITransportProtocol.Name"/>
        /// </summary>
        public string Name
        {
            get
            {
                return "tcp";
            }
        }

        /// <summary>
        /// <see cref="ITransportProtocol.openChannel"/>
        /// </summary>
        public IChannel openChannel(string URI, IChannelHandler channelHandler, string Options)
        {
            URI uri = new URI(URI);
            IPEndPoint endPoint = Tools.Uri2EndPoint(uri);

            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // Connect runs while the socket is still blocking, so openChannel waits for the
            // connection or throws; TCPChannel needs the remote endpoint at construction.
            socket.Connect(endPoint);
            
            socket.NoDelay = true;
            socket.Blocking = false;
            socket.ReceiveBufferSize = this.m_Config.SocketBufferSize;
            socket.SendBufferSize = this.m_Config.SocketBufferSize;    

            TCPChannel channel = new TCPChannel(socket);
            // The handler is attached before registerSubscriber, because TCPChannel's
            // reactor-facing members dereference it.
            channel.ChannelHandler = channelHandler;

            m_SocketReactor.registerSubscriber(channel);
            
            return channel;
        }

        /// <summary>
        /// <see cref="ITransportProtocol.startChannelServer"/>
        /// </summary>
        public IChannelServer startChannelServer(string URI, IChannelAcceptor channelAcceptor, string Options)
        {
            URI uri = new URI(URI);
            IPEndPoint endPoint = Tools.Uri2EndPoint(uri, true);

            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            socket.Bind(endPoint);
            // Listen allows a backlog of 5 pending connections; non-blocking mode is set
            // afterwards so that TCPChannelServer's Accept never stalls the reactor.
            socket.Listen(5);
            
            socket.NoDelay = true;
            socket.Blocking = false;
            socket.ReceiveBufferSize = this.m_Config.SocketBufferSize;
            // These sizes apply to the listening socket; TCPChannelServer sets them again on each
            // accepted socket from the same config.
            socket.SendBufferSize = this.m_Config.SocketBufferSize;    

            TCPChannelServer channelServer = new TCPChannelServer(socket, channelAcceptor, m_Config);

            m_SocketReactor.registerSubscriber(channelServer);

            return channelServer;
        }
    }
}
