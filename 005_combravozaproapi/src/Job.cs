using System;
using proarmiapi.Api;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// A <see cref="Job"/> is a job that has been taken up by a <see cref="Server"/> instance.
    /// A <see cref="Job"/> instance allows querying for information about the job, such as the time of scheduling, timeout, or task name.
    /// Furthermore, it permits querying about the status and owner of the job.
    /// It also allows controlling the job, such as deleting a job, or termination of a running job.
    /// </summary>
    public class Job
    {
        /// <summary>
        /// The session handle used for every server call about this job; set in both constructors,
        /// so only SessionId checks it for null.
        /// </summary>
        Session session;
        /// <summary>
        /// Cached server snapshot, fetched lazily by the getters below and replaced only by
        /// refresh(); status read from it goes stale until refresh() is called.
        /// </summary>
        SessionInfo sessionInfo;
        ServiceProvider serviceProvider;
        JobInteractor jobInteractor;
        JobMessageHandler jobMsgHandler;

        /// <summary>
        /// Create a new job
        /// </summary>
        /// <param name="jobInteractor">The <see cref="JobInteractor"/> responsible for sending messages to and receiving messages from this job</param>
        internal Job(JobInteractor jobInteractor)
        {
            // The session, provider and handler are taken from the interactor, which must already
            // have them set, as scheduleJob does before building this Job.
            this.jobInteractor = jobInteractor;
            this.session = jobInteractor.PROSession;
            this.serviceProvider = jobInteractor.ServiceProvider;
            this.jobMsgHandler = jobInteractor.JobMessageHandler;
        }

        /// <summary>
        /// Set up a new job that has no <see cref="JobInteractor"/> currently listening to it.
        /// </summary>
        /// <param name="sessionInfo">The session information, as reported by the server.</param>
        /// <param name="serviceProvider">The service provider to use when communicating with this job.</param>
        /// <param name="msgHandler">The message handler to use in interpreting incoming messages for this session.</param>
        internal Job(SessionInfo sessionInfo, ServiceProvider serviceProvider, JobMessageHandler msgHandler)
        {
            // No sessionInfo fetch is needed here because the server list already supplied it.
            this.session = sessionInfo.session;
            this.sessionInfo = sessionInfo;
            this.serviceProvider = serviceProvider;
            this.jobMsgHandler = msgHandler;
            // A listed job starts without listeners; assigning JobInteractor later wires one up
            // and subscribes it.
            this.jobInteractor = null;
        }

        /// <summary>
        /// Allows registering a new <see cref="JobInteractor"/> to control this job. Any message listeners installed by a previous <see cref="JobInteractor"/>
        /// will be removed.
        /// </summary>
        public JobInteractor JobInteractor
        {
            get { return this.jobInteractor; }
            set
            {
                // remove any things set for the current jobInteractor
                if (jobInteractor != null)
                {
                    // The old interactor is unsubscribed first so that two interactors never
                    // receive the same session's messages.
                    jobInteractor.unregisterForMessages();
                }

                jobInteractor = value;

                // set up all things necessary for the new jobInteractor
                if (jobInteractor != null)
                {
                    // The new interactor gets this job's provider, handler and session before
                    // registering, because registerForMessages reads the session's clientQueueID.
                    jobInteractor.ServiceProvider = serviceProvider;
                    jobInteractor.JobMessageHandler = jobMsgHandler;
                    jobInteractor.PROSession = session;
                    jobInteractor.registerForMessages();
                }
            }
        }

        /// <summary>
        /// Returns true if this job has started but ended (that includes errors, timeouts, killed jobs).
        /// </summary>
        /// <returns>true if the session has ended, false otherwise.</returns>
        public bool hasEnded()
        {
            // Relies on the SessionState ordering: every value from FINISHED upward counts as
            // ended, every value below it as still pending or running.
            return this.Status >= SessionState.FINISHED;
        }

        /// <summary>
        /// Refresh status and other session information from the server.
        /// </summary>
        public void refresh()
        {
            // Replaces the cache unconditionally; the lazy getters only fetch when the cache is
            // null.
            sessionInfo = serviceProvider.RetrieveSessionInfo(session);
        }

        /// <summary>
        /// Terminate a running job.
        /// </summary>
        public void terminate()
        {
            // Status may use the cached snapshot, so a job that ended since the last refresh can
            // still be sent a terminate request.
            if (Status < SessionState.ERROR)
            {
                serviceProvider.terminateSession(session);
            }
        }

        /// <summary>
        /// Delete a job from the server.
        /// </summary>
        public void delete()
        {
            // remove any listeners that may have been installed due to this job interactor.
            if (jobInteractor != null)
            {
                // Listeners are removed before the session is deleted so no further messages reach
                // the interactor for a vanished session.
                jobInteractor.unregisterForMessages();
            }
            serviceProvider.deleteSession(session);
        }

        /// <summary>
        /// The application (name and version) that this job is currently running.
        /// </summary>
        public string App
        {
            get
            {
                // The first access to any property fetches the snapshot; later accesses reuse it.
                if ((sessionInfo == null))
                {
                    sessionInfo = this.serviceProvider.RetrieveSessionInfo(this.session);
                }
                // For example a project named "plan" at version "2" gives "plan 2".
                return this.sessionInfo.project.name + " " + this.sessionInfo.project.version;
            }
        }

        /// <summary>
        /// The backend session ID of this session used when communicating with the server.
        /// </summary>
        public string SessionId
        {
            get
            {
                // Session can be null here only if the interactor or session info supplied none.
                if (session == null)
                {
                    return null;
                }
                return session.sessionID;
            }
        }

        /// <summary>
        /// The description of this job.
        /// </summary>
        public string Description
        {
            get
            {
                if ((sessionInfo == null))
                {
                    sessionInfo = serviceProvider.RetrieveSessionInfo(session);
                }
                return sessionInfo.requestInfo.description;
            }
        }

        /// <summary>
        /// The current status of the session
        /// </summary>
        public SessionState Status
        {
            get
            {
                if ((sessionInfo == null))
                {
                    sessionInfo = serviceProvider.RetrieveSessionInfo(session);
                }

                // Casts the raw integer status straight to SessionState without range checking.
                return (SessionState)sessionInfo.status;
            }
        }

        /// <summary>
        /// The owner of this session in the format username@environment.
        /// </summary>
        public string Owner
        {
            get
            {
                if ((sessionInfo == null))
                {
                    sessionInfo = serviceProvider.RetrieveSessionInfo(session);
                }

                // For example username "ann" in environment "prod" gives "ann@prod".
                return sessionInfo.owner.username + "@" + this.sessionInfo.owner.environment;
            }
        }

        /// <summary>
        /// The time when this session was created.
        /// </summary>
        public DateTime Created
        {
            get
            {
                if ((sessionInfo == null))
                {
                    sessionInfo = serviceProvider.RetrieveSessionInfo(session);
                }

                // Parsed with the current culture's rules; a format the parser does not accept
                // throws FormatException.
                return DateTime.Parse(sessionInfo.createTime);
            }
        }

        /// <summary>
        /// How long a session has been running for.
        /// </summary>
        public TimeSpan RunTime
        {
            get
            {
                if ((sessionInfo == null))
                {
                    sessionInfo = serviceProvider.RetrieveSessionInfo(session);
                }

                // runTime is taken as seconds; 90 gives 00:01:30.
                return TimeSpan.FromSeconds(sessionInfo.runTime);
            }
        }

        /// <summary>
        /// How long a session has been queuing for.
        /// </summary>
        public TimeSpan QueueTime
        {
            get
            {
                if ((sessionInfo == null))
                {
                    sessionInfo = serviceProvider.RetrieveSessionInfo(session);
                }

                // queueTime is taken as seconds, like runTime.
                return TimeSpan.FromSeconds(sessionInfo.queueTime);
            }
        }

        /// <summary>
        /// Convert to a string.
        /// </summary>
        /// <returns>A list of all relevant settings for this job.</returns>
        public override string ToString()
        {
            // Each property here can trigger a server round trip when the cache is still empty.
            return "Job{App=" + App + ", Description=" + Description + ", Status=" + Status.ToString() + ", Owner=" + Owner + ", Created=" + Created.ToString() + ", RunTime=" + RunTime.ToString() + ", QueueTime=" + QueueTime.ToString() + "}";
        }
    }
}
