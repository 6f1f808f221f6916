/*
 * Joins two channels into a two-way byte relay made of two linked ForwardConnection objects that
 * share one fair reentrant lock. The master is bound to the request channel and the slave to the
 * forward channel. In onRead each side reads from its own channel into its own ring buffer, and in
 * onWrite it drains the peer's buffer into its own channel, so bytes arriving on one channel leave
 * on the other. Only the master holds the connection store and core. Shutting down or closing
 * either side marks it terminated and unlinks both peers under the lock, then closes the channel
 * and shuts down the peer outside it.
 */
using System;
using armi4net.net;

using Spring.Threading.Locks;
using log4net;
using System.Reflection;

namespace armi4net.Implementation
{

    internal class ForwardConnection
        : IBaseConnection
    {
        /// <summary>
        /// Shared by both halves: the slave receives the master's lock, so buffer access and
        /// teardown from either side are serialized.
        /// </summary>
        private ILock               m_Lock;
        private ConnectionStore     m_ConnectionStore;
        private ICore              m_Core;
        private IChannel           m_Channel;
        /// <summary>
        /// The other half of the pair, cleared on both halves by shutdown or onClose so the later
        /// peer shutdown finds no peer to call back into.
        /// </summary>
        private ForwardConnection   m_Peer;
        /// <summary>
        /// Set once under the lock; shutdown and onClose run their teardown at most once.
        /// </summary>
        private bool                m_bIsTerminated;
        private URI                 m_LocalURI;
        private URI                 m_RemoteURI;
        private string              m_strDescription;
        /// <summary>
        /// Holds bytes read from this side's channel until the peer writes them to its own channel;
        /// its size comes from config.ForwardBufferSize.
        /// </summary>
        private RingByteBuffer m_RingByteBuffer;

        internal ForwardConnection(ConnectionStore connectionStore,
                                   ICore core,
                                   IChannel requestChannel, IChannel forwardChannel,
                                   string strResource,
                                   IConfig config)
        {
            m_Lock = new ReentrantLock(true);

            m_ConnectionStore = connectionStore;
            m_Core            = core;
            m_Channel         = requestChannel;
            m_bIsTerminated   = false;

            initBuffer(config);

            m_LocalURI      = new URI(requestChannel.LocalURI);
            m_RemoteURI     = new URI(requestChannel.RemoteURI);
            m_strDescription = "{ForwardConnection[Master], ";
            m_strDescription += m_LocalURI;
            m_strDescription += " <-> ";
            m_strDescription += m_RemoteURI;
            m_strDescription += "}";

            // The slave is created last and is given this object as its peer, which completes the
            // two-way link.
            m_Peer = new ForwardConnection(m_Lock, this, forwardChannel, config);
        }

        /// <summary>
        /// Slave constructor: store and core are left unset, so the slave's Core returns null and
        /// its shutdown skips the store removal.
        /// </summary>
        private ForwardConnection(ILock theLock, ForwardConnection peer,
                                  IChannel forwardChannel,
                                  IConfig config)
        {
            m_Lock          = theLock;
            m_Peer          = peer;
            m_Channel       = forwardChannel;
            m_bIsTerminated = false;

            initBuffer(config);

            m_LocalURI      = new URI(forwardChannel.LocalURI);
            m_RemoteURI     = new URI(forwardChannel.RemoteURI);
            m_strDescription = "{ForwardConnection[Slave], ";
            m_strDescription += m_LocalURI;
            m_strDescription += " <-> ";
            m_strDescription += m_RemoteURI;
            m_strDescription += "}";
        }

        private void initBuffer(IConfig config)
        {
            int nBufferSize = config.ForwardBufferSize;

            m_RingByteBuffer = new RingByteBuffer(nBufferSize);
        }

        internal ForwardConnection Peer
        {
            get { return m_Peer; }
        }

        public void shutdown(bool bFlushMessagesFirst, int nFlushTimeout)
        {
            IChannel myChannel            = null;
            ForwardConnection peerChannel = null;

            // State is swapped out under the lock, but the channel close and peer shutdown below
            // run after unlocking.
            m_Lock.Lock();
            try {
                if (m_bIsTerminated) {
                    return;
                }

                m_bIsTerminated = true;
            
                myChannel       = m_Channel;
                m_Channel       = null;
                peerChannel     = m_Peer;
                m_Peer          = null;

                if (peerChannel != null) {
                    // Clearing the peer's back-link means the peer's own shutdown finds no peer
                    // and does not call back into this object.
                    peerChannel.m_Peer = null;
                }

                if (m_ConnectionStore != null) {
                    m_ConnectionStore.removeConnection(this);
                    m_ConnectionStore = null;
                }
            }
            finally {
                m_Lock.Unlock();
            }

            if (myChannel != null) {
                myChannel.close();
            }

            if (peerChannel != null) {
                peerChannel.shutdown(true, 1000);
            }
        }

        public string LocalURI
        {
            get { return m_LocalURI.ToString(); }
        }

        public string RemoteURI
        {
            get { return m_RemoteURI.ToString(); }
        }

        public ICore Core
        {
            get { return m_Core; }
        }

        public bool hasDataToWrite
        {
            get
            {
                // Looks at the peer's buffer, because that buffer holds the bytes this side's
                // channel will send; false once the pair is unlinked.
                return m_Peer != null && m_Peer.m_RingByteBuffer.hasWriteRemaining();
            }
        }

        public void onRead(IReadDataStream inputChannel)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("onRead["+ToString()+"]("+inputChannel+")");
            }

            m_Lock.Lock();
            try {
                int nBytesRead = 0;
                try {
                    // When the buffer reports no read room, returns without touching the stream,
                    // leaving its data there until the peer drains the buffer.
                    if (!m_RingByteBuffer.hasReadRemaining()) {
                        return;
                    }
                    // An exception inside readFrom is logged and leaves nBytesRead at 0, so only a
                    // negative count returned by readFrom raises the InternalException below.
                    nBytesRead = m_RingByteBuffer.readFrom(inputChannel);
                } catch (Exception ex) {
                    if (logger.IsErrorEnabled) {  
                        logger.Error("Exception during read: ", ex);  
                    }  
                }
                if (nBytesRead < 0) {
                    throw new InternalException("obtained "+nBytesRead+" bytes on readable channel");
                }
            }
            finally {
                m_Lock.Unlock();
            }
        }

        public void onWrite(IWriteDataStream outputChannel)
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("onWrite["+ToString()+"]("+outputChannel+")");
            }

            m_Lock.Lock();
            try {
                // Writes from the peer's buffer, not this side's: data read on the other channel
                // goes out on this one. Exceptions are logged and not rethrown.
                m_Peer.writeTo(outputChannel);
            } catch (Exception ex) {
                if (logger.IsErrorEnabled) {  
                    logger.Error("IOException during write: "+ex);  
                }  
            }
            finally {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Same teardown as shutdown, except that the channel is dropped without close(); the peer
        /// is still shut down outside the lock.
        /// </summary>
        public void onClose()
        {
            if (logger.IsDebugEnabled) {
                logger.Debug("onClose["+ToString()+"]()");
            }

            ForwardConnection forwardConnection = null;

            m_Lock.Lock();
            try {
                if (m_bIsTerminated) {
                    return;
                }

                m_bIsTerminated = true;
                m_Channel       = null;
                forwardConnection = m_Peer;
                m_Peer          = null;

                if (forwardConnection != null) {
                    forwardConnection.m_Peer = null;
                }

                if (m_ConnectionStore != null) {
                    m_ConnectionStore.removeConnection(this);
                    m_ConnectionStore = null;
                }
            }
            finally {
                m_Lock.Unlock();
            }

            if (forwardConnection != null) {
                forwardConnection.shutdown(true, 1000);
            }
        }

        public void onError()
        {
            if (logger.IsWarnEnabled) {
                logger.Warn("onError["+ToString()+"]()");
            }

            // Errors are handled as a close after a warning.
            onClose();
        }

        private void writeTo(IWriteDataStream outputChannel)
        {
            m_RingByteBuffer.writeTo(outputChannel);
        }

        public override string ToString()
        {
            return m_strDescription;
        }

        private static readonly ILog logger =
                LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
