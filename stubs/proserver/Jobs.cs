// Stand-in for the job server (not the server itself): users' sessions (jobs), their queues and the
// clients' connections, kept in memory. It runs no model: a started job hands its main procedure
// call back to the client, acknowledges it after the run time and completes; calls injected or
// queued meanwhile are acknowledged; a stop request or an interrupt ends the job INTERRUPTED.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using armi4net;
using log4net;
using proarmiapi.Api;

namespace JobServerStandIn
{
    /// <summary>The states of a job, as the client API numbers them (SessionState).</summary>
    internal static class State
    {
        internal const int Created = 0;
        internal const int Queued = 1;
        internal const int Running = 4;
        internal const int Finished = 6;
        internal const int Interrupted = 7;
    }

    internal class Job
    {
        internal SessionInfo Info = new SessionInfo();
        internal DateTime Created = DateTime.Now;
        internal DateTime Started;
        /// <summary>The main procedure call, the first the client sends to the worker queue.</summary>
        internal ClientRequest Main;
    }

    internal class Connection
    {
        internal string Id;
        internal IMessageListenerService Listener;
        internal HashSet<string> Queues = new HashSet<string>();
    }

    /// <summary>Everything the services share; every member is used under the lock of this object.</summary>
    internal class Jobs
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Method ids and flags of the messages (RequestMethodId, MessageFlag of the client API).</summary>
        internal const int RunProcedure = 2;
        internal const int SendAck = 4;
        internal const int StopExecution = 8;
        private const string SessionCompleted = "pro::session::SessionCompletedCallBack";
        private const string Json = "json";

        private readonly ICore m_Core;
        private readonly int m_RunTimeMs;
        internal readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        internal readonly Dictionary<string, Job> ById = new Dictionary<string, Job>();
        internal readonly Dictionary<string, Connection> Connections = new Dictionary<string, Connection>();

        internal Jobs(ICore core, int runTimeMs)
        {
            m_Core = core;
            m_RunTimeMs = runTimeMs;
        }

        internal static string newId()
        {
            return Guid.NewGuid().ToString("N");
        }

        internal Job byWorkerQueue(string queueId)
        {
            foreach (Job job in ById.Values)
            {
                if (job.Info.session.workerQueueID == queueId)
                {
                    return job;
                }
            }
            return null;
        }

        /// <summary>Sends a request to the client that listens on the job's client queue.</summary>
        private void send(Job job, ClientRequest request)
        {
            string queue = job.Info.session.clientQueueID;
            foreach (Connection connection in Connections.Values)
            {
                if (connection.Queues.Contains(queue))
                {
                    MessageData message = new MessageData();
                    message.messageId.connectionId = connection.Id;
                    message.messageId.queueId = queue;
                    message.messageId.msgId = newId();
                    m_Core.storeRecord(request, out message.messageBody, Json);
                    connection.Listener.SendAsyncMessage("", message);
                    return;
                }
            }
            logger.WarnFormat("no connection listens on queue {0}", queue);
        }

        private void acknowledge(Job job, ClientRequest call, int returnValue, string error)
        {
            ClientRequest ack = new ClientRequest();
            ack.methodId = SendAck;
            ack.content.reference = call.ack.reference;
            ack.content.returnValue = returnValue;
            ack.content.errorMessage = error;
            send(job, ack);
        }

        /// <summary>A message from a client to a job's worker queue.</summary>
        internal void receive(MessageData message)
        {
            ClientRequest request = new ClientRequest();
            m_Core.loadRecord(request, message.messageBody, Json);
            lock (this)
            {
                Job job = byWorkerQueue(message.messageId.queueId);
                if (job == null)
                {
                    logger.WarnFormat("message for unknown queue {0}", message.messageId.queueId);
                    return;
                }
                if (request.methodId == StopExecution)
                {
                    interrupt(job);
                }
                else if (job.Main == null)
                {
                    job.Main = request;
                    runIfReady(job);
                }
                else
                {
                    acknowledge(job, request, 0, "");
                }
            }
        }

        internal void start(Job job)
        {
            job.Info.status = State.Queued;
            runIfReady(job);
        }

        /// <summary>A started job with its main procedure runs: the call goes back to the client, and after the run time the job completes.</summary>
        private void runIfReady(Job job)
        {
            if (job.Info.status != State.Queued || job.Main == null)
            {
                return;
            }
            job.Info.status = State.Running;
            job.Started = DateTime.Now;
            job.Info.queueTime = (int)(job.Started - job.Created).TotalSeconds;
            ClientRequest handOver = new ClientRequest();
            handOver.methodId = RunProcedure;
            handOver.identifier = job.Main.identifier;
            handOver.arguments = job.Main.arguments;
            send(job, handOver);
            Timer timer = null;
            timer = new Timer(_ => { complete(job); timer.Dispose(); }, null, m_RunTimeMs, Timeout.Infinite);
        }

        private void complete(Job job)
        {
            lock (this)
            {
                if (job.Info.status != State.Running)
                {
                    return;
                }
                job.Info.status = State.Finished;
                finish(job, 0, "");
            }
        }

        /// <summary>A job not yet finished ends INTERRUPTED.</summary>
        internal void interrupt(Job job)
        {
            if (job.Info.status <= State.Running)
            {
                job.Info.status = State.Interrupted;
                finish(job, 1, "interrupted");
            }
        }

        private void finish(Job job, int returnValue, string error)
        {
            if (job.Started != default(DateTime))
            {
                job.Info.runTime = (int)(DateTime.Now - job.Started).TotalSeconds;
            }
            if (job.Main != null)
            {
                acknowledge(job, job.Main, returnValue, error);
            }
            ClientRequest completed = new ClientRequest();
            completed.methodId = RunProcedure;
            completed.identifier = SessionCompleted;
            send(job, completed);
        }

        internal static string isoTime(DateTime time)
        {
            return time.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
