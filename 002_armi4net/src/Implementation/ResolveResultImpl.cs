/*
 * Records the answer to an incoming connection request as a ResourceResult code and text, plus the
 * connection factory to use if the request is accepted. Callers invoke one of accept, acceptProxy,
 * reject or rejectRedirect. If none is called, the result keeps the default code InternalError
 * with the text "unknown error".
 */
using System.Collections.Generic;

namespace armi4net.Implementation {

	/// <summary>implements the IResolveResult interface </summary>
	internal class ResolveResultImpl : IResolveResult {
        /// <summary>classname for logging purposes</summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>response to send in response to the requests </summary>
        internal ResourceResult m_ResourceResult ;

        /// <summary>factory to create the dispatch channel when accepted</summary>
        internal IConnectionFactory m_ConnectionFactory;

        internal ConnectionStore m_ConnectionStore;

        internal ResolveResultImpl(ConnectionStore connectionStore) {
            m_ConnectionStore = connectionStore;
            m_ResourceResult = new ResourceResult();
        }

        public void accept(IChannel channel, List<string> vectorEncoding) {
            if (logger.IsDebugEnabled) {
                logger.Debug("accept");
            }

            // The factory is set before the encoding check, so it stays set even when the check
            // below fails.
            m_ConnectionFactory = new StandardConnectionFactory(m_ConnectionStore);

            // The result text becomes the name of the chosen protocol, so the handshake reply
            // tells the peer which encoding was picked.
            IPacketProtocol packetProtocol = m_ConnectionStore.getBestPacketProtocol(vectorEncoding);
            if (packetProtocol != null) {
                m_ResourceResult.nCode = ResourceResult.Codes.NoError;
                m_ResourceResult.strData = packetProtocol.Name;
            } else {
                m_ResourceResult.nCode = ResourceResult.Codes.EncodingNotFound;
                m_ResourceResult.strData = "none of the encodings are allowed/available";
                // The code and message are stored before the throw, so the error result can still
                // be sent even though the caller also sees an exception.
                throw new InternalException(m_ResourceResult.strData);
            }
        }

        public void acceptProxy(IChannel channel, List<string> vectorEncoding, string strURI, string strConnectOptions ) {
            if (logger.IsDebugEnabled) {
                logger.Debug("acceptProxy(...)");
            }
            // this method returns packet protocol on success (which is not needed here)
            try {
                // createRedirectConnection fills m_ConnectionFactory through the ref argument. Its
                // returned string becomes the result data.
                m_ResourceResult.strData = m_ConnectionStore.createRedirectConnection(channel, vectorEncoding, strURI, strConnectOptions, ref m_ConnectionFactory);
                m_ResourceResult.nCode = ResourceResult.Codes.NoError;
            } catch (System.Exception ex) {
                // Any failure is turned into an InternalError result with the exception message
                // and is not thrown again.
                m_ResourceResult.nCode = ResourceResult.Codes.InternalError;
                m_ResourceResult.strData = ex.Message;
            }
        }

        public void reject(IChannel channel, int nErrorCode, string strMessage) {
            if (logger.IsDebugEnabled) {
                logger.Debug("reject( " + nErrorCode + ", '" + strMessage + "')");
            }
            // Clearing the factory means no factory is left to build a connection for this
            // rejected request.
            m_ConnectionFactory = null;
            m_ResourceResult.nCode = nErrorCode;
            m_ResourceResult.strData = strMessage;
        }

        public void rejectRedirect(IChannel channel, string strURI) {
        	if (logger.IsDebugEnabled) {
        		logger.Debug("rejectRedirect( '" + strURI + "')");
        	}
        	m_ConnectionFactory = null;
            // The target URI goes in the data field, so the peer receives it together with the
            // Redirect code.
            m_ResourceResult.nCode = ResourceResult.Codes.Redirect;
            m_ResourceResult.strData = strURI;
        }
    }
}
