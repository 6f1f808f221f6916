using log4net;
using proarmiapi.Api;
using Spring.Threading.Locks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// The JobInteractor is used to exchange messages with a <see cref="Job"/>. These messages can either procedure call 
    /// messages or control messages such as stopping a SOLVE. Messages can be queued at the server for execution at a later time (<see cref="queue"/>).
    /// As an alternative, <see cref="inject"/> can be used to immediately run a procedure call at the server.
    /// 
    /// A JobInteractor can be used to register for messages from a running <see cref="Job"/>. As procedure calls come in, <see cref="onHandle"/> will be called.
    /// When a job finishes, <see cref="onFinished"/> will be called to allow some clean-up operations to take place. During a job, any errors
    /// will be reported using <see cref="onError"/>.
    /// </summary>
    public class JobInteractor
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Server-side callback names that signal completion and failure; onRunProcedure handles
        /// these instead of passing them to onHandle.
        /// </summary>
        private const String SESSION_COMPLETED = "pro::session::SessionCompletedCallBack";
        private const String SESSION_ERROR = "pro::session::ServerErrorCallBack";

        enum RequestType
        {
            /// <summary>
            /// The numeric values are sent to the server as the request type, so they must not be
            /// renumbered.
            /// </summary>
            DEFAULT = 0, STOP_TASK = 1, STOP_SOLVE = 2
        }

        /// <summary>
        /// Fair reentrant lock guarding the event, procedure-call and error queues; cvState wakes
        /// waiters in waitForEvent.
        /// </summary>
        private readonly ILock mtxState;
        private readonly ICondition cvState;

        private ServiceProvider serviceProvider;
        private JobMessageHandler jobMsgHandler;
        private Session session;

        /// <summary>
        /// Outstanding calls keyed by the reference sent with them, removed when their
        /// acknowledgement arrives.
        /// </summary>
        private readonly Dictionary<int, ProcedureCall> procedureCalls = new Dictionary<int, ProcedureCall>();
        private List<ProcedureCall> incomingProcedureCalls;
        private List<InteractiveJobEvent> interactiveJobEvents;
        private List<string> incomingErrors;
        /// <summary>
        /// Pre-incremented before use, so the first call sent gets reference 1; onProcedureAck
        /// treats reference 1 as the job's main procedure.
        /// </summary>
        private int newProcedureCallId;
        private bool subscribedForMessages;
        /// <summary>
        /// Ensures the finish thread is started at most once even if both the main ack and the
        /// completion callback arrive.
        /// </summary>
        private bool finishedScheduled;
        /// <summary>
        /// Delay between a finish trigger and onFinished, giving late messages time to arrive.
        /// </summary>
        private int finishMessageGraceTimeMs = 1000; // 1s
        /// <summary>
        /// The connection is assumed alive until this is more than maxLastTimeCheckConnected old.
        /// </summary>
        private DateTime lastTimeConnected = DateTime.Now;
        private TimeSpan maxLastTimeCheckConnected = new TimeSpan(0, 1, 0); // 1 min

        /// <summary>
        /// Create a new <see cref="JobInteractor"/> instance
        /// </summary>
        public JobInteractor()
        {
            mtxState = new ReentrantLock(true);
            cvState = mtxState.NewCondition();
            subscribedForMessages = false;
            incomingProcedureCalls = new List<ProcedureCall>();
            interactiveJobEvents = new List<InteractiveJobEvent>();
            incomingErrors = new List<string>();
        }

        /// <summary>
        /// Create a <see cref="JobInteractor"/> with a custom finish message grace timeout. A finish message is only sent after
        /// all queued messages have been processed. When communication with the server is slower, it may take some time
        /// between this event happens and the completed message arrives at this client. This creation method allows setting
        /// a custom grace timeout to wait for this event. If it does not arrive within this time, the job will be assumed
        /// finished. Use this method if SOLVE completed messages arrive late.
        /// </summary>
        /// <param name="finishMessageGraceTimeoutMs">time to wait before declaring a job finished after a finish message is queued.</param>
        public JobInteractor(int finishMessageGraceTimeoutMs)
        {
            mtxState = new ReentrantLock(true);
            cvState = mtxState.NewCondition();
            subscribedForMessages = false;
            incomingProcedureCalls = new List<ProcedureCall>();
            interactiveJobEvents = new List<InteractiveJobEvent>();
            incomingErrors = new List<string>();
            this.finishMessageGraceTimeMs = finishMessageGraceTimeoutMs;
        }

        internal ServiceProvider ServiceProvider
        {
            get
            {
                return serviceProvider;
            }
            set
            {
                serviceProvider = value;
            }
        }

        internal JobMessageHandler JobMessageHandler
        {
            get
            {
                return jobMsgHandler;
            }
            set
            {
                jobMsgHandler = value;
            }
        }

        internal Session PROSession
        {
            get
            {
                return session;
            }
            set
            {
                session = value;
            }
        }

        #region Handling messages
        /// <summary>
        /// Callback when the job has finished.
        /// </summary>
        public virtual void onFinished()
        {
            logger.Info("onFinished");
            mtxState.Lock();
            // Events are queued in arrival order and consumed one at a time by waitForEvent.
            try
            {
                interactiveJobEvents.Add(InteractiveJobEvent.Finished);
                cvState.SignalAll();
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        /// <summary>
        /// Callback when the PRO session has an error.
        /// </summary>
        /// <param name="errorMessage">error message</param>
        public virtual void onError(string errorMessage)
        {
            logger.ErrorFormat("onError: '{0}'", errorMessage);

            mtxState.Lock();
            try
            {
                interactiveJobEvents.Add(InteractiveJobEvent.Error);
                incomingErrors.Add(errorMessage);
                cvState.SignalAll();
            }
            finally
            {
                mtxState.Unlock();
            }
        }

        /// <summary>
        /// Callback when a procedure is to be executed that has been sent for execution by PRO.
        /// </summary>
        /// <param name="procedureCall">a procedure call that needs to be executed</param>
        public virtual void onHandle(ProcedureCall procedureCall)
        {
            logger.InfoFormat("onHandle: ProcedureCall '{0}'", procedureCall.ProcedureName);
            mtxState.Lock();
            try
            {
                // The call is queued before its event so a caller that wakes on ProcedureCall
                // always finds it via firstIncomingProcedureCall.
                incomingProcedureCalls.Add(procedureCall);
                interactiveJobEvents.Add(InteractiveJobEvent.ProcedureCall);
                cvState.SignalAll();
            }
            finally
            {
                mtxState.Unlock();
            }
        }
        #endregion //Handling messages

        #region Public methods on JobInteractor

        /// <summary>
        /// Explicitly waits for a <see cref="InteractiveJobEvent"/> for at most the given timeout.
        /// </summary>
        /// <param name="timeout">max time to wait for incoming events</param>
        /// <returns>a <see cref="InteractiveJobEvent"/> instance.</returns>
        public InteractiveJobEvent waitForEvent(TimeSpan timeout)
        {
            //Need init otherwise C# will complain later.
            InteractiveJobEvent result = InteractiveJobEvent.TimeOut;

            mtxState.Lock();

            bool timeoutNotExpired = true;

            try
            {
                // At most once a minute this asks the provider; a lost connection is reported as
                // an Error event with the message "Connection lost" queued.
                if (!isConnected())
                {
                    incomingErrors.Add("Connection lost");
                    return InteractiveJobEvent.Error;
                }

                // The deadline is fixed once so spurious wakeups do not extend the total wait.
                DateTime date = DateTime.Now;
                date += timeout;

                // Loops because a wakeup need not mean an event is queued; once AwaitUntil reports
                // the deadline passed and the queue is still empty, TimeOut is returned.
                while (interactiveJobEvents.Count == 0)
                {
                    if (timeoutNotExpired == true)
                    {
                        timeoutNotExpired = cvState.AwaitUntil(date);
                    }
                    else
                    {
                        return result;
                    }
                }

                // Removes only one event; each call to waitForEvent consumes exactly one.
                result = interactiveJobEvents[0];
                interactiveJobEvents.RemoveAt(0);
            }
            finally
            {
                mtxState.Unlock();
            }

            return result;
        }

        /// <summary>
        /// Retrieves the first incoming procedure call, or null if none exist.
        /// </summary>
        /// <returns>a procedure call if it exists, null otherwise.</returns>
        public ProcedureCall firstIncomingProcedureCall()
        {
            ProcedureCall result = null;
            mtxState.Lock();

            try
            {
                if (incomingProcedureCalls.Count > 0)
                {
                    result = incomingProcedureCalls[0];
                    incomingProcedureCalls.RemoveAt(0);
                }
            }
            finally
            {
                mtxState.Unlock();
            }

            return result;
        }

        /// <summary>
        /// Returns the first error message if there is any at all, or null otherwise.
        /// </summary>
        /// <returns>an error message if one exists, null otherwise.</returns>
        public string firstIncomingError()
        {
            string result = null;
            mtxState.Lock();

            try
            {
                if (incomingErrors.Count > 0)
                {
                    result = incomingErrors[0];
                    incomingErrors.RemoveAt(0);
                }
            }
            finally
            {
                mtxState.Unlock();
            }

            return result;
        }

        /// <summary>
        /// Sends a procedure call immediately to the running procedure for execution.
        /// </summary>
        /// <param name="procedureCall">the procedure to execute in the running job.</param>
        public void inject(ProcedureCall procedureCall)
        {
            sendProcedureCall(procedureCall, true, true);
        }

        /// <summary>
        /// Puts a procedure call on the queue at the server for execution at a later time.
        /// </summary>
        /// <param name="procedureCall">the procedure to execute in the running job.</param>
        public void queue(ProcedureCall procedureCall)
        {
            sendProcedureCall(procedureCall, true);
        }

        /// <summary>
        /// Stops a running SOLVE statement on the current running job.
        /// </summary>
        public void stopSolve()
        {
            logger.DebugFormat("Stopping solve for job {0}", this.session);
            ClientRequest request = new ClientRequest();
            // Method id 8 is used for both stop requests; only the type distinguishes solve from
            // task.
            request.methodId = 8;
            request.type = (int)RequestType.STOP_SOLVE;
            // Stop requests are sent non-live with priority set.
            serviceProvider.sendMessage(this.session, request, false, true);
        }

        /// <summary>
        /// Stop the execution of the initial procedure call for this job.
        /// </summary>
        public void stopTask()
        {
            logger.DebugFormat("Stopping session {0}", this.session);
            ClientRequest request = new ClientRequest();
            request.methodId = 8;
            request.type = (int)RequestType.STOP_TASK;
            serviceProvider.sendMessage(this.session, request, false, true);
        }
        #endregion

        #region Internal methods

        internal bool isConnected()
        {
            // Caches a positive check for maxLastTimeCheckConnected, so a connection dropped
            // within that window is not detected until it expires.
            if (DateTime.Now - this.lastTimeConnected > this.maxLastTimeCheckConnected)
            {
                if (this.serviceProvider.isConnected())
                {
                    this.lastTimeConnected = DateTime.Now;
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Register for all relevant events for a session.
        /// </summary>
        internal void registerForMessages()
        {
            // The handler is subscribed before the provider so the handler is ready to route
            // messages by the time they can arrive.
            jobMsgHandler.subscribe(this.session.clientQueueID, this);
            this.serviceProvider.subscribe(this.session.clientQueueID);
            this.subscribedForMessages = true;
        }

        /// <summary>
        /// Stop all event handling for this session. This will make sure this client does not receive any
        /// other events.
        /// </summary>
        internal void unregisterForMessages()
        {
            // Guarded so repeated calls from Job.delete, the JobInteractor setter and callFinish
            // do not unsubscribe twice.
            if (subscribedForMessages)
            {
                this.serviceProvider.unsubscribe(this.session.clientQueueID);
                jobMsgHandler.unsubscribe(this.session.clientQueueID);
                this.subscribedForMessages = false;
            }
        }

        internal void sendProcedureCall(ProcedureCall procedureCall)
        {
            sendProcedureCall(procedureCall, true);
        }

        internal void sendProcedureCall(ProcedureCall procedureCall, bool isLive)
        {
            sendProcedureCall(procedureCall, isLive, false);
        }

        internal void sendProcedureCall(ProcedureCall procedureCall, bool isLive, bool priority)
        {
            // default(TimeSpan) is zero, so these overloads send a timeOut of 0.
            sendProcedureCall(procedureCall, isLive, priority, default(TimeSpan));
        }

        internal void sendProcedureCall(ProcedureCall procedureCall, bool isLive, bool priority, TimeSpan timeout)
        {
            // The counter and dictionary are updated together under the dictionary's lock.
            int procedureKey;
            lock (procedureCalls)
            {
                procedureKey = ++newProcedureCallId;
                // Stored before sending so the acknowledgement can be matched even if it arrives
                // immediately.
                procedureCalls.Add(procedureKey, procedureCall);
            }

            ClientRequest clientRequest = new ClientRequest();
            // TotalMilliseconds is truncated to int; a one-hour timeout gives 3600000.
            clientRequest.timeOut = (int)timeout.TotalMilliseconds;
            // The ack comes back on this session's client queue carrying this reference.
            clientRequest.ack.reference = procedureKey;
            clientRequest.ack.ackQueue = this.session.clientQueueID;

            clientRequest.identifier = procedureCall.ProcedureName;
            // Method id 2 marks a procedure call; arguments are converted in the order given.
            clientRequest.methodId = 2;
            clientRequest.arguments = new List<ValueArray>();
            foreach (Identifier param in procedureCall.ProcedureArguments)
            {
                clientRequest.arguments.Add(ProcedureArgumentConvertor.convertToPROValueArray(param));
            }

            this.serviceProvider.sendMessage(this.session, clientRequest, isLive, priority);
        }
        #endregion

        #region Private methods

        internal void onProcedureAck(AckContent ackContent)
        {
            logger.DebugFormat("onProcedureAck: '{0}'", ackContent.reference);
            ProcedureCall getPc;
            bool found;
            lock (procedureCalls)
            {
                found = procedureCalls.TryGetValue(ackContent.reference, out getPc);
                if (found)
                {
                    procedureCalls.Remove(ackContent.reference);
                }
            }
            if (found)
            {
                // A nonzero return value marks failure and is reported through onError; the call
                // is still removed from the table.
                if (ackContent.returnValue != 0)
                {
                    onError("while running procedure '" + getPc.ProcedureName + "':" + ackContent.errorMessage.Trim());
                }
            }
            else
            {
                logger.WarnFormat("ignoring unknown ProcedureCall with reference '{0}'", ackContent.reference);
            }
            // Checked even when the reference was unknown, so an ack for reference 1 always
            // schedules the finish.
            if (ackContent.reference == 1)
            {
                // the first message is the job's main procedure, meaning we have to be finished when this is acknowledged.
                logger.DebugFormat("Received ACK for main/first procedure, requesting scheduling of job finish");
                scheduleFinish();
            }
        }

        /// <summary>
        /// Waits for a predefined gracing period (to make sure message handling completes) and calls onFinished.
        /// </summary>
        private void callFinish()
        {
            // Runs on its own thread, so the sleep delays only the finish and not message
            // handling.
            Thread.Sleep(this.finishMessageGraceTimeMs);
            // Unsubscribes before signalling Finished so no further events follow the Finished
            // event.
            this.unregisterForMessages();
            this.onFinished();
        }

        private void scheduleFinish()
        {
            // Not locked; this relies on the callers not racing each other.
            if (finishedScheduled == false)
            {
                finishedScheduled = true;
                logger.InfoFormat("Scheduling job finish over {0} ms", finishMessageGraceTimeMs);
                Thread thread = new Thread(callFinish);
                thread.Start();
            }
            else
            {
                logger.Debug("job finish was already scheduled");
            }
        }

        /// <summary>
        /// Invoked when a procedure is scheduled to run on the backend, either a Handle or a control message.
        /// </summary>
        /// <param name="clientRequest">a <see cref="ClientRequest"/> message.</param>
        internal void onRunProcedure(ClientRequest clientRequest)
        {
            logger.DebugFormat("onRunProcedure: '{0}'", clientRequest.identifier);

            switch (clientRequest.identifier)
            {
                case SESSION_COMPLETED:
                    logger.DebugFormat("Received call to '{0}', request to schedule finish", SESSION_COMPLETED);
                    scheduleFinish();
                    break;
                case SESSION_ERROR:
                    onError("general error during session");
                    break;
                default:
                    onHandleProcedureCall(clientRequest.identifier, clientRequest.arguments);
                    break;
            }
        }

        /// <summary>
        /// Invoked when the backend wants this process to run a procedure.
        /// </summary>
        /// <param name="identifier">procedure name</param>
        /// <param name="arguments">list of parameters</param>
        private void onHandleProcedureCall(string identifier, IList<ValueArray> arguments)
        {
            logger.DebugFormat("onHandleProcedureCall: '{0}'", identifier);
            // Arguments are converted positionally, keeping the server's order.
            int nArgs = arguments.Count;
            Identifier[] procArgs = new Identifier[nArgs];
            for (int i = 0; i < nArgs; i++)
            {
                ValueArray va = arguments.ElementAt(i);
                procArgs[i] = ProcedureArgumentConvertor.convertToIdentifier(va);
            }
            this.onHandle(new ProcedureCall(identifier, procArgs));
        }
        #endregion
    }
}
