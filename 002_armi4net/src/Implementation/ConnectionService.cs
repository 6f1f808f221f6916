using log4net;
using System.Reflection;
using Spring.Threading.Locks;

namespace armi4net.Implementation
{
    /// <summary>
    /// This class implements a server public interface to create and export
    /// new objects and to setup a connection to a resource
    /// </summary>
    internal class ConnectionService : IConnectionService, IChannelAcceptor
    {
        #region MemberData

        // log 4net
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // a lock
        private ILock m_Lock;

        // pointer to the connfactory store
        private ConnectionStore m_ConnectionStore;

        // pointer to the handshake processing thread
        private ConnectionHandshakeThread m_HandshakeThread;

        // pointer to the channel server
        private IChannelServer m_ChannelServer;

        // the local URI
        private string m_strLocalURI;
        #endregion // MemberData

        #region Memberfunctions

        internal ConnectionService(ConnectionStore cs, ConnectionHandshakeThread cht)
        {
            m_Lock = new Spring.Threading.Locks.ReentrantLock(true);
            m_ConnectionStore = cs;
            m_HandshakeThread = cht;
        }

        #region -IConnectionService-

        /// <summary>
        /// Returns the local URI
        /// </summary>
        public string LocalURI
        {
            get { return m_strLocalURI; }
        }

        /// <summary>
        /// closes the connection service
        /// </summary>
        public void close()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("close()");
            }
            m_Lock.Lock();
            try
            {
                // Unregisters from the store before closing the channel server, and clears the
                // members so later accept calls return null.
                m_ConnectionStore.removeConnectionService(this);
                m_ChannelServer.close();

                //set all members to invalid state...
                m_HandshakeThread = null;
                m_ConnectionStore = null;
                m_ChannelServer = null;
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Returns an URI for the given skeleton
        /// </summary>
        public string object2uri(ISkeletonObject skeleton)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("object2uri()");
            }
            // The object URI is the local URI followed by '?' and the skeleton's local object id.
            return (m_strLocalURI + "?" + skeleton.getLocalObjectId());
        }

        /// <summary>
        /// Accepts new connections
        /// This function is called by the channel server object
        /// </summary>
        public IChannelHandler accept(IChannel newChannel)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("accept('" + newChannel.RemoteURI + "')");
            }
            IChannelHandler handshake = null;
            m_Lock.Lock();
            try
            {
                // After close() these members are null, so a channel arriving late gets no handler
                // instead of a handshake.
                if (m_ChannelServer == null || m_ConnectionStore == null)
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.Warn("Connection service in deinitialized state, returning null");
                    }
                    return null;
                }

                handshake = new PassiveConnectionHandshake(newChannel, m_HandshakeThread);
            }
            finally
            {
                m_Lock.Unlock();
            }
            return handshake;
        }

        internal void setChannelServer(IChannelServer channelServer)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("setChannelServer()");
            }
            m_Lock.Lock();
            try
            {
                m_ChannelServer = channelServer;
                // The local URI is copied once here; it is not refreshed if the server's URI
                // changes later.
                m_strLocalURI = m_ChannelServer.LocalURI;
            }
            finally
            {
                m_Lock.Unlock();
            }
        }
        #endregion // -IConnectionService-
        #endregion // Memberfunctions
    }
}
