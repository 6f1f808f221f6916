/*
 * Builds forward-connection pairs for a connection store. Each createConnection call pairs the
 * request channel given at construction with the remote channel. It stores the master half in the
 * store and returns the slave half as the connection for the remote channel. The most recent pair
 * is kept in m_ForwardConnection, replacing any earlier one.
 */
using log4net;
using System.Reflection;

namespace armi4net.Implementation
{
    internal class ForwardConnectionFactory
        : IConnectionFactory
    {
        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private ConnectionStore      m_This;
        private IChannel              m_RequestChannel;
        internal ForwardConnection    m_ForwardConnection;

        internal ForwardConnectionFactory(ConnectionStore connectionStore,
                                          IChannel requestChannel)
        {
            m_This           = connectionStore;
            m_RequestChannel = requestChannel;
        }

        public IBaseConnection createConnection(IChannel remoteChannel,
                                                bool bPassiveConnection,
                                                string strPacketProtocol,
                                                string strResource)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("createConnection('"+remoteChannel.RemoteURI+
                        "', '"+strPacketProtocol+
                        "', '"+strResource+"')");
            }

            m_ForwardConnection = new ForwardConnection(m_This, m_This.Core,
                                                        m_RequestChannel, remoteChannel,
                                                        strResource,
                                                        m_This.Core.getConfig());
            // Only the master is stored; it removes itself from the store when shut down or
            // closed.
            m_This.storeConnection(m_ForwardConnection);

            // The slave half is bound to remoteChannel, so it is what the caller drives for that
            // channel.
            return m_ForwardConnection.Peer;
        }
    }
}
