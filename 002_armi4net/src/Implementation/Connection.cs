/*
 * Handles one logical connection over a channel. Incoming bytes from onRead are assembled into
 * packets by the protocol's receiver and handed to the dispatcher pool. Outgoing packets from
 * enqueue are written at once when the queue is empty, or queued until onWrite commits them. Queue
 * and shutdown state are guarded by one fair lock, whose condition lets shutdown wait for the
 * queue to drain. Whichever of shutdown, onClose or onError runs first sets the shutting-down flag
 * and discards queued packets; after that, reads and enqueues are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using armi4net;
using armi4net.net;
using Spring.Threading.Locks;

namespace armi4net.Implementation
{
  class Connection : IBaseConnection
  {
    private ConnectionStore m_ConnectionStore;

    private IChannel m_Channel;
    private DispatcherPool m_DispatcherPool;
    private IPacketReceiver m_PacketReceiver;

    private bool m_bPassive;
    private URI m_strLocalURI;
    private URI m_strRemoteURI;
    private string m_strDescription;
    private PacketFactory m_PacketFactory;

    /// <summary>
    /// Packet still being assembled between onRead calls; the receiver fills it by ref, and it is
    /// null when no packet is in progress.
    /// </summary>
    private IPacket m_currentInPacket;

    private ILock m_Lock;
    private ICondition m_Cond;
    /// <summary>
    /// Never reset once set; it makes enqueue and onRead drop data, and it makes onClose and
    /// onError return early.
    /// </summary>
    private bool m_bShuttingDown;
    /// <summary>
    /// Packets not fully written when enqueued, in send order; onWrite only ever works on the head.
    /// </summary>
    private Queue<IPacket> m_queueOutPacket;

    // debug statistics
    private long m_nPacketRecv;
    private long m_nPacketSend;

    /// <summary>
    /// Stored at construction so enqueue can write directly without going through m_Channel.
    /// </summary>
    private IWriteDataStream m_WritableByteChannel;

    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal Connection(ConnectionStore connectionStore, bool bPassive, IChannel newChannel, IPacketProtocol packetProtocol, string strResource)
    {
      m_ConnectionStore = connectionStore;
      
      m_Channel = newChannel;
      m_bPassive = bPassive;

      m_DispatcherPool = connectionStore.DispatcherPool;
      m_Lock = new ReentrantLock(true);
      m_Cond = m_Lock.NewCondition();

      // The resource is appended to each channel URI string; for example, resource "svc" adds
      // "svc" to the end of the channel's remote URI text.
      m_strRemoteURI = new URI( m_Channel.RemoteURI + strResource);
      m_strLocalURI = new URI( m_Channel.LocalURI + strResource);

      //
      m_strDescription = "{";
      m_strDescription += m_bPassive ? "Passive" : "Active";
      m_strDescription += ", ";
      m_strDescription += packetProtocol.Name;
      m_strDescription += ", ";
      m_strDescription += m_strLocalURI;
      m_strDescription += " <-> ";
      m_strDescription += m_strRemoteURI;
      m_strDescription += "}";

      m_PacketReceiver = packetProtocol.createPacketReceiver(m_ConnectionStore.Core);
      m_PacketFactory = new PacketFactory(this, packetProtocol);

      m_currentInPacket = null;

      m_queueOutPacket = new Queue<IPacket>();
      m_bShuttingDown = false;

      m_WritableByteChannel = m_Channel.WriteDataStream;

      // 
      m_nPacketRecv = 0;
      m_nPacketSend = 0;
    }

    #region IConnection

    /// <summary>
    /// With bFlushMessagesFirst, shutdown waits for queued packets to be written; an nFlushTimeout
    /// of -1 waits without limit, and any other value is a limit in milliseconds.
    /// </summary>
    public void shutdown(bool bFlushMessagesFirst, int nFlushTimeout)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("shutdown(" + (bFlushMessagesFirst ? "True" : "False") + ", "+ nFlushTimeout + " )");


      m_Lock.Lock();
      try
      {
        if (!m_bShuttingDown)
        {
          m_bShuttingDown = true;

          // should we flush the packet queue ?
          if (bFlushMessagesFirst && m_queueOutPacket.Count > 0)
          {
            // wait till we flush the queue
            if (nFlushTimeout == -1 )
            {
              // Await releases the lock, so onWrite can keep dequeuing; onWrite signals once the
              // queue empties during shutdown.
              do
              {
                m_Cond.AwaitUninterruptibly();
              } 
              while (m_queueOutPacket.Count > 0);
            }
            else
            {
              TimeSpan timeOut = TimeSpan.FromMilliseconds(nFlushTimeout);

              // block until signalled or earlier if timeout expires
              DateTime timeout = DateTime.Now + timeOut;
              try
              {
                // AwaitUntil returns false at the deadline. For example, with nFlushTimeout 2000,
                // packets still queued two seconds later are logged and then destroyed by
                // clearPacketQueue.
                do
                {
                }
                while (m_queueOutPacket.Count > 0 && m_Cond.AwaitUntil(timeout));

                if (m_queueOutPacket.Count > 0 && logger.IsWarnEnabled)
                  logger.Warn("while shutting down not all messages could be flushed due to timeout");
              }
              catch (ThreadInterruptedException e)
              {
                if (logger.IsWarnEnabled)
                  logger.Warn("while shutting down not all messages could be flushed due to interrupted exception: ", e);
              }
            }
          }

          // clear (the remaining) message queue content
          clearPacketQueue();
          m_PacketFactory.clearCompletionHandlers();
        }
      }
      finally
      {
        m_Lock.Unlock();
      }

      // close the underlying channel
      if (m_Channel != null)
        m_Channel.close();
      m_Channel = null;

      // remove ourselves from the connection store (which makes the call back)
      if (m_ConnectionStore != null)
        m_ConnectionStore.removeConnection(this);

      // delete local references - we will be callbacked at most ones by the channel but we should still
      // get rid off all references in this class since we'll discard it soon!
      clearPointers();
    }

    #endregion IExchangingConnection

    #region IReadChannelHandler

    public string LocalURI
    {
      get { return m_strLocalURI.ToString(); }
    }

    public string RemoteURI
    {
      get { return m_strRemoteURI.ToString(); }
    }

    public ICore Core
    {
      get { return m_ConnectionStore.Core; }
    }

    /// <summary>
    /// Read without the lock, so the answer can change right after it is returned.
    /// </summary>
    public bool hasDataToWrite
    {
      get
      {
        return (m_queueOutPacket.Count > 0);
      }
    }

    public void onRead(IReadDataStream readDataStream)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("onRead[" + ToString() + "](" + readDataStream + ")");

      m_Lock.Lock();
      try
      {
        if (m_bShuttingDown)
        {
          if (logger.IsWarnEnabled)
            logger.Warn("receiving data while logical layer is being shut down");
          
          return;
        }

        // if at least one message is complete, get rid of them here
        if (m_PacketReceiver.receiveData(readDataStream, ref m_currentInPacket))
        {
          do
          {
            m_nPacketRecv++;
            m_DispatcherPool.dispatch(m_currentInPacket, m_PacketFactory);

            m_currentInPacket = null;

          } while (m_PacketReceiver.receiveNextPacket(ref m_currentInPacket));
        }
      }
      finally
      {
        m_Lock.Unlock();
      }
    }

    public void onWrite(IWriteDataStream writeDataStream)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("onWrite[" + ToString() + "](" + writeDataStream + ")");

      // The head packet is committed and dequeued under the lock, so a shutdown or error that
      // clears the queue cannot run in between.
      m_Lock.Lock();

      IPacket packet = null;
      bool bCommitted = false;
      try
      {
        packet = m_queueOutPacket.Peek();

        // A false commit means the packet was only partly written; it stays at the head, and the
        // next onWrite continues it.
        if (packet.commit(writeDataStream))
        {
          m_queueOutPacket.Dequeue();
          m_nPacketSend++;
          bCommitted = true;

          // we signal only of we are shutting down and the enqueue send thread is on the "leave()" operation
          if (m_bShuttingDown && m_queueOutPacket.Count == 0)
            m_Cond.Signal();
        }
      }
      finally
      {
        m_Lock.Unlock();
      }

      // Destroying the packet happens outside the lock, and only for a packet that was fully
      // written and dequeued.
      if (bCommitted)
        packet.destroy();
    }

    public void onClose()
    {
      if (logger.IsInfoEnabled)
        logger.Info("onClose[" + ToString() + "]");

      // Unlocked fast path; the flag is checked again under the lock so only one caller does the
      // cleanup.
      if (m_bShuttingDown)
        return;

      m_Lock.Lock();
      try
      {
        if (!m_bShuttingDown)
        {
          m_bShuttingDown = true;

          // remove ourselves from the connection store (which makes the call back)
          if (m_ConnectionStore != null)
            m_ConnectionStore.removeConnection(this);

          clearPacketQueue();
          clearPointers();
        }
      }
      finally
      {
        m_Lock.Unlock();
      }
    }

    public void onError()
    {
      if (logger.IsErrorEnabled)
        logger.Error("onError[" + ToString() + "]");

      if (m_bShuttingDown)
        return;

      m_Lock.Lock();
      try
      {
        if (!m_bShuttingDown)
        {
          m_bShuttingDown = true;

          // remove ourselves from the connection store (which makes the call back)
          if (m_ConnectionStore != null)
            m_ConnectionStore.removeConnection(this);

          clearPacketQueue();
          clearPointers();
        }
      }
      finally
      {
        m_Lock.Unlock();
      }
    }

    #endregion IReadChannelHandler

    private void clearPointers()
    {
      m_Channel = null;
      m_ConnectionStore = null;
      m_PacketReceiver = null;
      m_DispatcherPool = null;
      m_PacketFactory = null;
    }

    /// <summary>
    /// Each discarded packet is destroyed, and a warning reports how many were dropped.
    /// </summary>
    private void clearPacketQueue()
    {
      if (m_queueOutPacket.Count == 0)
        return;

      if (logger.IsWarnEnabled)
        logger.Warn("clearPacketQueue[" + ToString() + "]: discarding " + m_queueOutPacket.Count + " packets that are still left in queue");

      while (m_queueOutPacket.Count > 0)
      {
        // discard message
        IPacket packet = m_queueOutPacket.Dequeue();
        packet.destroy();
      }
    }

    internal void enqueue(IPacket packet)
    {
      m_Lock.Lock();

      try
      {
        if (!m_bShuttingDown)
        {
          // Writing directly is only allowed when nothing is queued; otherwise this packet would
          // overtake earlier ones. A packet that commits only partly is queued so onWrite can
          // finish it.
          if (m_queueOutPacket.Count == 0 && packet.commit(m_WritableByteChannel))
          {
            packet.destroy();
          }
          else
          {
            m_queueOutPacket.Enqueue(packet);
          }
        }
        else
        {
          if (logger.IsWarnEnabled)
            logger.Warn("enqueue[" + ToString() + "]: discarding packet");
        }
      }
      finally
      {
        m_Lock.Unlock();
      }
    }

    /// <summary>
    /// Becomes null after clearPointers runs at shutdown, close or error.
    /// </summary>
    internal PacketFactory PacketFactory
    {
      get
      {
        return m_PacketFactory;
      }
    }
  }
}
