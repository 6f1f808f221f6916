/*
 * Runs a background thread that sorts incoming packets by the operation type in their dispatch
 * header. It pops each DispatchData from the in queue and reads its header record. Invocations and
 * notifications go on to the out queue for handling elsewhere. Responses and errors are dispatched
 * at once on this thread, and unknown types are destroyed. The thread runs until the in queue is
 * terminated, so that queue must be terminated before stopProcessing is called.
 */
using System.Threading;
using armi4net.internals;

namespace armi4net.Implementation {

	internal class PacketHandler {

		  private readonly PacketQueue m_PacketQueueIn;

		  private readonly PacketQueue m_PacketQueueOut;

		  private readonly DirectDispatch m_DirectDispatch;

		  private Thread m_Thread;

          internal PacketHandler(PacketQueue packetQueueIn, PacketQueue packetQueueOut, Core theEngine) {
		    m_PacketQueueIn = packetQueueIn;
		    m_PacketQueueOut = packetQueueOut;
              m_DirectDispatch = new DirectDispatch(theEngine);
		  }

          private void run() {
            if (logger.IsDebugEnabled) {
                logger.Debug("enter run");
            }

            DispatchData data = null;
            // pop blocks while the queue is empty and returns false only after the queue's
            // terminate, which is the sole way this loop ends.
            while ( m_PacketQueueIn.pop(out data) ) {
                IPacketExtractor extractor = data.packet.PacketExtractor;
                extractor.enterScope(DispatchIds.Field.Names);
                // A fresh record is filled by reference for each packet, so no field from the
                // previous packet is carried over.
                data.di = new DispatchInfoHack();
                extractor.extractRecord(0, ref data.di);
                extractor.leaveScope();

                switch (data.di.type) {
                case (byte)DispatchIds.OperationType.NOTIFY:
                case (byte)DispatchIds.OperationType.INVOKE:
                    m_PacketQueueOut.push(data);
                    break;

                case (byte)DispatchIds.OperationType.RESPONSE:
                case (byte)DispatchIds.OperationType.ERROR:
                    // Results are handed over on this thread without a second queue, so they can
                    // reach waiting callers even while invocations are still queued on the out
                    // queue.
                    m_DirectDispatch.dispatch(data.packet, data.ctx, data.di);
                    break;

                default:
                    if (logger.IsErrorEnabled) {
                        logger.Error("discarding packet of unknown type '\\" + data.di.type + "'");
                    }
                    // The packet is released here because no other queue or handler takes
                    // ownership of it.
                    data.packet.destroy();
                    break;
                }
            }

            if (logger.IsDebugEnabled) {
                logger.Debug("leave run");
            }
        }

        /// <summary> Starts processing of {@link DispatchData} in a background thread.</summary>
        internal void startProcessing() {
            if (logger.IsDebugEnabled) {
                logger.Debug("Start Processing");
            }

            this.m_Thread = new Thread(this.run);
            this.m_Thread.Start();

            if (logger.IsDebugEnabled) {
                logger.Debug("Started Processing");
            }
        }

        /// <summary> Stops processing of {@link DispatchData}s in the background thread</summary>
        internal void stopProcessing() {
            if (logger.IsDebugEnabled) {
                logger.Debug("Stopping with processing");
            }

            try {
                // wait for any wait calls
                this.m_Thread.Join();
                this.m_Thread = null;
            }
            catch (ThreadInterruptedException e) {
                if (logger.IsErrorEnabled) {
                    logger.Error("StopProcessing", e);
                }
            }

            if (logger.IsDebugEnabled) {
                logger.Debug("Stopped processing");
            }
        }

        // members
        /// <summary>classname for logging purposes</summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
