using System;
using System.Net;
using System.Net.Sockets;

namespace armi4net.net
{
    /// <summary>
    /// Test helper that listens on a URI and keeps the last accepted socket for the test to
    /// inspect.
    /// </summary>
    class MockListenService : ISelectEventSubscriber
    {
        private Socket m_Socket;
        /// <summary>
        /// Public so tests can read the accepted socket straight after a read event.
        /// </summary>
        public Socket m_AcceptedSocket;
        private SelectReactor m_Reactor;

        public MockListenService()
        {
            m_Socket = null;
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
                return m_Reactor;
            }
            set
            {
                m_Reactor = value;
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
                // Blocking accept; the socket is never set non-blocking, so this is only safe when
                // select reported a pending connection.
                m_AcceptedSocket = m_Socket.Accept();
                return true;
            }
            return false;
        }

        /// <summary>
        /// binds a listening socket to the host and port of the uri
        /// </summary>
        /// <param name="uri"></param>
        public void startListening(Uri uri)
        {
            // Binds to the first address DNS returns for the host; with several addresses the
            // choice depends on resolver order.
            IPAddress address = Dns.GetHostEntry(uri.Host).AddressList[0];
            m_Socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            m_Socket.Bind(new IPEndPoint(address, uri.Port));
            m_Socket.Listen(5);
        }

        /// <summary>
        /// closes the listening socket
        /// </summary>
        public void stopListening()
        {
            // Must follow startListening; before it the socket is null.
            m_Socket.Close();
        }
    }
}
