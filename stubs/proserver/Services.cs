// Stand-in for the job server (not the server itself): the services the client looks up by name,
// answering from the jobs and connections kept in memory (Jobs.cs). It accepts any user.
using System;
using System.Collections.Generic;
using armi4net;
using proarmiapi.Api;

namespace JobServerStandIn
{
    internal class AuthenticationService : AuthenticationServiceSkeleton
    {
        private readonly Jobs m_Jobs;

        internal AuthenticationService(Jobs jobs)
        {
            m_Jobs = jobs;
        }

        public override string Login(string dnsName, string environment, string username, string password)
        {
            string ticket = Jobs.newId();
            lock (m_Jobs)
            {
                m_Jobs.Users[ticket] = new User { username = username, environment = environment };
            }
            return ticket;
        }
    }

    /// <summary>The server side of a client's connection: the client sends its messages here.</summary>
    internal class WorkerListener : MessageListenerServiceSkeleton
    {
        private readonly Jobs m_Jobs;

        internal WorkerListener(Jobs jobs)
        {
            m_Jobs = jobs;
        }

        public override void SendAsyncMessage(string ticket, MessageData message)
        {
            m_Jobs.receive(message);
        }
    }

    internal class MessagingService : MessagingServiceSkeleton
    {
        private readonly Jobs m_Jobs;

        internal MessagingService(Jobs jobs)
        {
            m_Jobs = jobs;
        }

        public override ConnectionInfo CreateConnection(string ticket, IMessageListenerService listener)
        {
            Connection connection = new Connection { Id = Jobs.newId(), Listener = listener };
            lock (m_Jobs)
            {
                m_Jobs.Connections.Add(connection.Id, connection);
            }
            WorkerListener worker = new WorkerListener(m_Jobs);
            getCore().activate(worker);
            return new ConnectionInfo { id = connection.Id, remote = worker };
        }

        public override int TerminateConnection(string ticket, string connectionId)
        {
            lock (m_Jobs)
            {
                return m_Jobs.Connections.Remove(connectionId) ? 0 : 1;
            }
        }

        public override int AddQueueToConnection(string ticket, string queueId, string connectionId)
        {
            lock (m_Jobs)
            {
                Connection connection;
                if (!m_Jobs.Connections.TryGetValue(connectionId, out connection))
                {
                    return 1;
                }
                connection.Queues.Add(queueId);
                return 0;
            }
        }

        public override int RemoveQueueFromConnection(string ticket, string queueId, string connectionId)
        {
            lock (m_Jobs)
            {
                Connection connection;
                return m_Jobs.Connections.TryGetValue(connectionId, out connection) && connection.Queues.Remove(queueId) ? 0 : 1;
            }
        }
    }

    internal class SessionManagerService : SessionManagerServiceSkeleton
    {
        private readonly Jobs m_Jobs;

        internal SessionManagerService(Jobs jobs)
        {
            m_Jobs = jobs;
        }

        private Job find(string ticket, string sessionId)
        {
            Job job;
            if (!m_Jobs.ById.TryGetValue(sessionId, out job))
            {
                throw new UserException(1, "No session '" + sessionId + "'.");
            }
            return job;
        }

        public override Session NewSession(string ticket, Project project)
        {
            lock (m_Jobs)
            {
                Job job = new Job();
                job.Info.session = new Session { sessionID = Jobs.newId(), clientQueueID = Jobs.newId(), workerQueueID = Jobs.newId() };
                User owner;
                job.Info.owner = m_Jobs.Users.TryGetValue(ticket, out owner) ? owner : new User();
                job.Info.project = project;
                job.Info.createTime = Jobs.isoTime(job.Created);
                job.Info.status = State.Created;
                m_Jobs.ById.Add(job.Info.session.sessionID, job);
                return job.Info.session;
            }
        }

        public override int SetRequestInfo(string ticket, Session session, RequestInfo requestInfo)
        {
            lock (m_Jobs)
            {
                find(ticket, session.sessionID).Info.requestInfo = requestInfo;
                return 0;
            }
        }

        public override int StartSession(string ticket, Session session, string licenseName, int priorityAdjustment, int scheduledAt)
        {
            lock (m_Jobs)
            {
                m_Jobs.start(find(ticket, session.sessionID));
                return 0;
            }
        }

        public override int InterruptSession(string ticket, Session session)
        {
            lock (m_Jobs)
            {
                m_Jobs.interrupt(find(ticket, session.sessionID));
                return 0;
            }
        }

        public override SessionInfo RetrieveSessionInfo(string ticket, string sessionId)
        {
            lock (m_Jobs)
            {
                return find(ticket, sessionId).Info;
            }
        }

        public override IList<SessionInfo> RetrieveSessions(string ticket)
        {
            lock (m_Jobs)
            {
                List<SessionInfo> infos = new List<SessionInfo>();
                foreach (Job job in m_Jobs.ById.Values)
                {
                    infos.Add(job.Info);
                }
                return infos;
            }
        }

        public override int ClearSessionDatabase(string ticket, string[] id)
        {
            lock (m_Jobs)
            {
                int status = 0;
                foreach (string sessionId in id)
                {
                    status |= m_Jobs.ById.Remove(sessionId) ? 0 : 1;
                }
                return status;
            }
        }
    }
}
