/*
 * Wraps an already connected socket as a select-reactor subscriber that asks only for read events.
 * When the reactor reports the socket readable, it peeks one byte, leaving that byte queued in the
 * socket, and reports false once the peer has closed. The caller can therefore tell arriving data
 * from a closed connection without consuming anything.
 */
using System.Net.Sockets;
using log4net;

namespace armi4net.net
{
    class MockSocketService : ISelectEventSubscriber
    {
        public Socket m_Socket;
        private SelectReactor m_Reactor;


        public MockSocketService(Socket socket)
        {
            m_Socket = socket;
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
            // Check if we have a nice Read event
            //
            if ((activatedEvents & SelectEvent.Read) == SelectEvent.Read)
            {
                byte[] peekByte = new byte[1];
                // A readable socket that yields 0 bytes on a peek means the remote side shut down
                // the connection, so false is returned; any byte that is seen stays unread.
                if (m_Socket.Receive(peekByte, 1, SocketFlags.Peek) <= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
