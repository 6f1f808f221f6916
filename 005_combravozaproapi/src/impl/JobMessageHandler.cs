/*
 * Routes asynchronous messages to per-queue JobInteractor objects. subscribe registers an
 * interactor under a queue id and unsubscribe removes it. SendAsyncMessage decodes the message
 * body into a ClientRequest through the ServiceProvider and dispatches it by method id to the
 * interactor registered for the message's queue id. One fair reentrant lock guards the map and is
 * held for the whole decode and dispatch, so messages are handled one at a time and an unsubscribe
 * cannot interleave with a dispatch.
 */
using log4net;
using proarmiapi.Api;
using Spring.Threading;
using Spring.Threading.Locks;
using System.Collections.Generic;
using System.Reflection;

namespace com.bravoza.pro.api.impl
{
    class JobMessageHandler : MessageListenerServiceSkeleton
    {
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public JobMessageHandler(ServiceProvider serviceProvider)
        {
            mtxState = new ReentrantLock(true);
            this.serviceProvider = serviceProvider;
        }

        public override void SendAsyncMessage(string ticket, MessageData message)
        {
            mtxState.Lock();
            try
            {
                ClientRequest clientRequest = new ClientRequest();
                serviceProvider.decode(message.messageBody, clientRequest);
                // The queue id inside the message id selects the interactor; messages for unknown
                // ids, for example after unsubscribe, are logged and dropped.
                string taskId = message.messageId.queueId;
                JobInteractor ji;
                if (jobInteractors.TryGetValue(taskId, out ji))
                {
                    logger.DebugFormat("SendAsyncMessage: Received clientRequest for queue '{0}'", taskId);
                    onHandleRequest( ji, clientRequest);
                }
                else
                {
                    logger.WarnFormat("SendAsyncMessage: ignoring message for no longer registered queue: '{0}'", taskId);
                }
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        private void onHandleRequest(JobInteractor ji, ClientRequest clientRequest)
        {
            // SEND_ACK and RUN_PROCEDURE are forwarded to the interactor, SEND_DATA and
            // STOP_EXECUTION are logged and ignored, and any other id falls through with no
            // action.
            switch ((RequestMethodId)clientRequest.methodId)
            {
                case RequestMethodId.SEND_ACK:
                    ji.onProcedureAck(clientRequest.content);
                    break;
                case RequestMethodId.RUN_PROCEDURE:
                    ji.onRunProcedure(clientRequest);
                    break;
                case RequestMethodId.SEND_DATA:
                    logger.WarnFormat("ignoring SEND_DATA request");
                    break;
                case RequestMethodId.STOP_EXECUTION:
                    logger.WarnFormat("ignoring STOP_EXECUTION request");
                    break;
            }
        }

        internal void subscribe(string queueId, JobInteractor ji)
        {
            mtxState.Lock();
            try
            {
                // A duplicate queue id is rejected, so each queue has at most one interactor.
                if (jobInteractors.ContainsKey(queueId))
                {
                    throw new RuntimeException("A JobInteractor was already registered with this job");
                }
                jobInteractors.Add(queueId, ji);
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        internal void unsubscribe(string queueId)
        {
            mtxState.Lock();
            try
            {
                // Removing an id that is not registered does nothing.
                jobInteractors.Remove(queueId);
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        private Dictionary<string, JobInteractor> jobInteractors = new Dictionary<string, JobInteractor>();
        private ILock mtxState;
        private ServiceProvider serviceProvider;
    }
}
