/*
 * Gives access to the remote services reached through an ARMI core: creating, starting,
 * interrupting and clearing sessions, attaching message queues, sending JSON-encoded requests
 * through a throttled sender, and moving files in and out of storage buckets. openConnection must
 * run first, because it builds serviceHolder, which every remote call uses, and the proTicket
 * getter needs serviceHolder to log in. proTicket and armiCore are both created lazily on first
 * read. proTicket logs in again once its 30-minute lifetime has passed, so any remote call may
 * trigger a fresh login. closeConnection undoes openConnection: it stops the sender, ends the
 * remote connection, shuts down the core and stops the tunnel.
 */
using System;
using System.Collections.Generic;
using armi4net;
using com.bravoza.pro.api;
using log4net;
using proarmiapi;
using proarmiapi.Api;
using Spring.Threading;

namespace com.bravoza.pro.api.impl
{

    internal class ServiceProvider {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Status that remote calls return on success. A different status throws in startSession
        /// and subscribe, but is only logged in unsubscribe, terminateSession, deleteSession and
        /// closeConnection.
        /// </summary>
        private static int SUCCESS = 0;
            private static String JSON_FORMAT = "json";
        private static int PRIORITY_ADJUSTMENT = 1;
        private static String LICENSE_NAME = "";
        /// <summary>
        /// The ticket lifetime. The proTicket getter adds it to the time of each login to set
        /// ticketExpiration.
        /// </summary>
        private static TimeSpan DEFAULT_TICKET_EXPIRE_DELTA = new TimeSpan( 0, 30, 0 );

        private com.bravoza.pro.api.WebSockTun.IWebSocketTunnel wsTun;
        private ServerConfig srvConfig;
        private ICore realArmiCore;
        private ServiceHolder serviceHolder;
        private String realProTicket;
        private ConnectionInfo connInfo;

        private DateTime ticketExpiration;

        /// <summary>
        /// Each value is a separate bit. sendMessage adds each flag at most once, so the sum equals
        /// a bitwise OR.
        /// </summary>
        public enum MessageFlag
        {
            ACK = 1
            , PRIORITY = 2
            , SYNC_ONLY = 4
            , LIVE = 8
        }

        private bool TicketExpired(String _ticket)
        {
            // Expiry is judged from ticketExpiration alone, with zero margin. The ticket argument
            // does not affect the result.
            return TicketExpired(_ticket, TimeSpan.Zero);
        }

        /// <summary>
        /// True when less than maxDelta remains before ticketExpiration. Without a delta, a ticket
        /// counts as expired once its lifetime of 30 minutes has passed, and proTicket logs in again.
        /// </summary>
        private bool TicketExpired(String _ticket, TimeSpan maxDelta)
        {
            DateTime now = DateTime.Now;
            // Example with a delta: with ticketExpiration at 10:30, now at 10:26 and maxDelta of 5
            // minutes, 4 minutes is less than 5, so the result is true.
            return ( ticketExpiration - now ) < maxDelta;
        }

        internal String proTicket {
            get
            {
                // The null check forces the first login, before ticketExpiration has ever been
                // set.
                if ((realProTicket == null) || TicketExpired(realProTicket))
                {
                    realProTicket = serviceHolder.authenticationService.Login( srvConfig.dnsName, srvConfig.environment, srvConfig.username, srvConfig.password );
                    // The lifetime counts from when Login returns, so time spent inside Login is
                    // not counted.
                    ticketExpiration = DateTime.Now + DEFAULT_TICKET_EXPIRE_DELTA;
                }
                return realProTicket;
            }
        }

        internal ICore armiCore {
            get {
                if (realArmiCore == null) {
                    // Created on first read. openConnection reads it before serviceHolder exists,
                    // so the core is in place before any service is built.
                    realArmiCore = createARMICore();
                }
                return realArmiCore;
            }
        }

        /// <summary>
        /// Started in openConnection with the connection's remote and stopped in closeConnection.
        /// sendMessage only queues messages through it.
        /// </summary>
        private ThrottledMessageSender throttledMessageSender = new ThrottledMessageSender();

		/// <summary>
		/// Stores the configuration only; nothing remote is contacted until openConnection.
		/// </summary>
		public ServiceProvider( ServerConfig config ) {
			srvConfig = config;
		}

        public Session createSession(JobConfig info) {
			logger.DebugFormat( "createSession entered with '{0}'", info );
            try {
                var proInfo = new Project();
                proInfo.name = info.ProjectName;
                proInfo.version = info.ProjectVersion;
                logger.DebugFormat("NewSession with '{0}'", proInfo);
                // Any failure, including the implicit login through proTicket, is rethrown as a
                // RuntimeException that carries info.
                return serviceHolder.sessionManagerService.NewSession( proTicket, proInfo );
            } catch (Exception e)
            {
                throw new RuntimeException( "Could not create new session for " + info, e );
            }
        }

        public void startSession( Session proSession, JobConfig info)
        {
			logger.DebugFormat( "startSession entered with '{0}'", info);
			try {
                var requestinfo = new RequestInfo();
                // TotalMilliseconds is a double, and the cast drops the fraction, e.g. 1500.9
                // becomes 1500. Timeouts beyond the Int32 range (about 24.8 days) do not fit.
                requestinfo.timeOut = (int)info.Timeout.TotalMilliseconds;
                requestinfo.description = info.Description;
                requestinfo.procedure = "aProcedure";
                logger.DebugFormat( "setRequestInfo with '{0}', '{1}'", proSession, requestinfo );
                // The request info must be accepted before StartSession is called. A non-zero
                // status aborts with a RuntimeException.
                if (serviceHolder.sessionManagerService.SetRequestInfo(proTicket, proSession, requestinfo) != SUCCESS)
                {
                    throw new RuntimeException( "Could not setRequestInfo with '" + proSession + "', '" + requestinfo + "'");
                }
                logger.DebugFormat( "startSession with '{0}'", proSession );
                // Whole seconds from JobConfig.DEFAULT_SCHEDULE_AT to ScheduleAt in UTC,
                // truncated. For example, 90.7 seconds becomes 90, and a ScheduleAt equal to the
                // default gives 0.
                Int32 scheduleAt = (Int32)(( info.ScheduleAt.ToUniversalTime() - JobConfig.DEFAULT_SCHEDULE_AT ).TotalSeconds);
                if (serviceHolder.sessionManagerService.StartSession(proTicket, proSession, LICENSE_NAME, PRIORITY_ADJUSTMENT, scheduleAt ) != SUCCESS)
                {
                    throw new RuntimeException( "Could not startSession with '{" + proSession + "}'");
                }
            }
            catch (UserException e)
            {
                // Only UserException and TimeOutException are wrapped here. The RuntimeExceptions
                // thrown above, and any other exception, propagate unchanged.
                throw new RuntimeException( "Could not startSession with '{" + proSession + "}':", e );
            }
            catch (TimeOutException e)
            {
                throw new RuntimeException( "Could not startSession with '{" + proSession + "}':", e);
            }
        }
        /// <summary>
        /// Attaches a queue to the connection made in openConnection, so connInfo must be set. A
        /// non-zero status throws, unlike in unsubscribe.
        /// </summary>
        public void subscribe( string queueID ) 
        {
            logger.DebugFormat( "invoking ManagerService.AddQueueToConnection( ticket, '{0}', '{1}' )", queueID, connInfo.id );
		    int status = serviceHolder.messagingService.AddQueueToConnection( proTicket, queueID, connInfo.id );
		    if (status != SUCCESS ) {
			throw new RuntimeException( "Could not subscribe with queue'" + queueID + "', status is " + status );
		    }
	    }

        /// <summary>
        /// Detaches the queue. A non-zero status is only logged as a warning, and the method
        /// returns normally.
        /// </summary>
        public void unsubscribe( string queueID )
        {
            logger.DebugFormat( "invoking MessagingService.RemoveQueueFromConnection( ticket, '{0}', '{1}' )", queueID, connInfo.id );
		    int status = serviceHolder.messagingService.RemoveQueueFromConnection( proTicket, queueID, connInfo.id );
		    if (status != SUCCESS ) {
			    logger.WarnFormat( "Could not unsubscribe with queue '{0}', status is {1}", queueID, status );
		    }
        }

	    public void terminateSession( Session session ) {
		try {
			logger.DebugFormat( "invoking ManagerService.InterruptSession( ticket, '{0}' )", session.sessionID );
			// A non-zero status is only warned about; exceptions, including a failed login, are
			// wrapped and rethrown.
			if (serviceHolder.sessionManagerService.InterruptSession( proTicket, session ) != SUCCESS )
			{
				logger.WarnFormat( "Could not terminateSession with proTicket '{0}', session is {1}", proTicket, session );
			}
		} catch (Exception e) {
            throw new RuntimeException( "Could not terminate session " + session, e );
		}
	}
	   
	public void deleteSession( Session session ) {
		try {
			logger.DebugFormat( "invoking ManagerService.ClearSessionDataBase( ticket, '{0}' )", session.sessionID );
			// The service takes an array of session IDs, so a one-element array is built for this
			// single session.
			if (serviceHolder.sessionManagerService.ClearSessionDatabase(proTicket, new string[] {session.sessionID}) != SUCCESS )
			{
				logger.WarnFormat( "Could not InterruptSession with proTicket '{0}', session is {1}", proTicket, session );
			}
		} catch (Exception e) {
            throw new RuntimeException( "Could not terminate session " + session, e );
		}
	}

    /// <summary>
    /// Uses only the ARMI core, not serviceHolder. The getter creates the core on demand.
    /// </summary>
    public byte[] encode( IRecord toEncode) {
        byte[] bytes;
        armiCore.storeRecord( toEncode, out bytes, JSON_FORMAT );
        return bytes;
    }

    public void decode( byte[] bytes, IRecord record)
    {
        armiCore.loadRecord( record, bytes, JSON_FORMAT );
    }

        /// <summary>
        /// The steps run in a fixed order. The tunnel must supply the endpoint before serviceHolder
        /// is built. serviceHolder must exist before proTicket can log in inside CreateConnection.
        /// connInfo.remote must exist before the sender can start.
        /// </summary>
        public void openConnection(JobMessageHandler msgHandler)
        {
            string actualEndpoint = srvConfig.endpoint;

            if (srvConfig.endpoint.StartsWith( "ws://" ) || srvConfig.endpoint.StartsWith( "wss://" ))
            {
                wsTun = com.bravoza.pro.api.WebSockTun.WebSocketTunnelFactory.createWebSocketTunnel();
                actualEndpoint = wsTun.start( srvConfig.endpoint );
            }
            
            serviceHolder = new ServiceHolder(armiCore, actualEndpoint);

            armiCore.activate(msgHandler);

            connInfo = serviceHolder.messagingService.CreateConnection( proTicket, msgHandler );
            throttledMessageSender.start( connInfo.remote );

        }

        public void closeConnection(JobMessageHandler msgHandler)
        {
            try
            {
		        // Remote teardown runs only when a connection was fully opened. Errors here are
		        // logged, not thrown, so the local cleanup below still runs.
		        if (connInfo != null && serviceHolder != null && serviceHolder.messagingService != null)
		        {
			        // The sender is stopped before the connection ends, so queued messages get
			        // their chance to go out first.
			        throttledMessageSender.stop( true, 1000 );
			        logger.DebugFormat( "invoking MessagingService.TerminateConnection( ticket, '{0}' )", connInfo.id );
			        int status = serviceHolder.messagingService.TerminateConnection( proTicket, connInfo.id );
			        if (status != SUCCESS )
			        {
				        logger.WarnFormat( "Could not detach message listener, status = {0}", status );
			        }
			        // Reached only when TerminateConnection returns, whatever its status. If a
			        // call above throws, serviceHolder keeps its value.
			        serviceHolder = null;
		        }
            }
            catch (Exception e)
            {
                logger.WarnFormat("Could not detach message listener, exception: {0}", e );
            }

            armiCore.deactivate( msgHandler );
            connInfo = null;
            armiCore.shutdown();
            if (wsTun != null)
            {
                wsTun.stop();
                wsTun = null;
            }
        }

        public bool isConnected()
        {
            try
            {
                // Any failure other than UserException or TimeOutException propagates. With no
                // connection open, there is nothing to ping.
                if (serviceHolder == null)
                {
                    return false;
                }
                // A heartbeat call that returns without throwing counts as connected.
                serviceHolder.sessionManagerService.heartbeat();
                return true;
            }
            catch (UserException)
            {
                return false;
            }
            catch (TimeOutException)
            {
                return false;
            }
        }

	/// <summary>
	/// Combines the open connection's id, the session's worker queue and a new GUID, so each
	/// message gets a distinct id. connInfo must be set.
	/// </summary>
	private MessageId getPROMessageId( Session session ) {
		var msgId = new MessageId();
		msgId.connectionId = connInfo.id;
		msgId.queueId = session.workerQueueID;
		msgId.msgId = Guid.NewGuid().ToString();
		logger.DebugFormat( "Created msgId '{0}'", msgId );
		return msgId;
	}

	public void sendMessage( Session session, ClientRequest request, Boolean isLive, Boolean priority)
    {
		var msgData = new MessageData();
		msgData.messageId = getPROMessageId( session );
		msgData.messageBody = encode( request );
		// ACK is always set. For example, priority together with live gives 1 + 2 + 8 = 11.
		msgData.flags = (int) MessageFlag.ACK;
		if (priority) {
			msgData.flags += (int) MessageFlag.PRIORITY;
		}
		if (isLive) {
			msgData.flags += (int) MessageFlag.LIVE;
		}
		// proTicket is read here, when the message is submitted, and may trigger a login.
		throttledMessageSender.submit( proTicket, msgData );
        }

        public IList<SessionInfo> RetrieveSessionList()
        {
            return serviceHolder.sessionManagerService.RetrieveSessions( proTicket );
        }

        public SessionInfo RetrieveSessionInfo( Session session )
        {
            return serviceHolder.sessionManagerService.RetrieveSessionInfo( proTicket, session.sessionID );
        }

	private static User getPROUser( String username, String environment ) {
		User user = new User();
		user.username = username;
		user.environment = environment;
		return user;
	}
	
	/// <summary>
	/// Builds a new core from the default configuration with only the invocation and connect
	/// timeouts overridden.
	/// </summary>
	private static ICore createARMICore() {
		IConfig config = ARMI.createDefaultConfig();
		config.InvocationTimeout = 60000;
		config.ConnectTimeout = 15000;

		return ARMI.createInstance( ARMI.createDefaultResourceResolver(), config );
	}

	/// <summary>
	/// Walks each prefix of path so parents exist before children. For {"a","b","c"}, it checks
	/// label "a" under {}, then "b" under {"a"}, then "c" under {"a","b"}. An empty path does
	/// nothing.
	/// </summary>
	private void createStorageBucketsIfNeeded( string[] path ) {
		try {
			for (int i = 0; i < path.Length; i++) {
				string[] subpath = new string[i];
				Array.Copy( path, subpath, i );
				string label = path[i];
				// A bucket counts as missing when its info comes back with an empty id.
				if (serviceHolder.storageService.GetBucketInfo( proTicket, subpath, label ).id.Length == 0) {
				    tryToCreateBucket( subpath, label );
				}
			}
		} catch (Exception e) {
            throw new RuntimeException("Could create storage buckets at " + path, e );
		}
	}
	
	/// <summary>
	/// A UserException from CreateBucket is logged and ignored. Any other exception reaches
	/// createStorageBucketsIfNeeded, which wraps it.
	/// </summary>
	void tryToCreateBucket( string[] subPath, string label ) {
		try {
            serviceHolder.storageService.CreateBucket( proTicket, subPath, label );
		} catch (UserException e) {
			logger.WarnFormat( "Could not create bucket: {0}", e );
		}
	}

    public void uploadFile(string fileToUpload, string[] path, string fileName)
    {
        try
        {
            createStorageBucketsIfNeeded( path );
            var fileInBasket = new FileRetriever(armiCore, fileToUpload);
            // fileName is passed for both name arguments. The call only starts the transfer, which
            // the loop below waits out by polling every 100 ms.
            serviceHolder.storageService.PutObjectVersion(proTicket, path, fileName, fileName, fileInBasket);
            while (!fileInBasket.isFileRetrieved())
            {
                logger.DebugFormat("Still uploading file {0} to {1}/{2}", fileToUpload, path, fileName );
                System.Threading.Thread.Sleep(100);
            }
        } 
        catch (Exception e)
        {
            // Only e.Message is kept; the caught exception is not attached as the inner exception.
            throw new RuntimeException("Could not upload file '" + fileToUpload
                                                        + "' with name '" + fileName
                                                                    + "' to path '"+ getStoragePath( path, fileName ) +"': remote error: " + e.Message);
        }
    }

    public void downloadFile(string[] path, string fileName, string fileToDownloadTo)
    {
        try {
            // Looks up the object's lastVersionID and then fetches that version, so the newest
            // version is the one downloaded.
            string version = serviceHolder.storageService.GetObjectInfo( proTicket, path, fileName).lastVersionID;

	        IFileRetriever fileOut = serviceHolder.storageService.GetObjectVersion( proTicket, version);
    	    downloadFile( fileOut, fileToDownloadTo );
        } catch (Exception e)
        {
            throw new RuntimeException("Could not download file with path '" + getStoragePath( path, fileName )
                                                        + "' to file '" + fileToDownloadTo
                                                            + "': remote error: " + e.Message );
        }
    }

    /// <summary>
    /// Any exception from GetObjectInfo yields false. That includes the case where no connection is
    /// open and serviceHolder is null.
    /// </summary>
    public bool fileDownloadable(string[] path, String fileName)
    {
        try
        {
            serviceHolder.storageService.GetObjectInfo(proTicket, path, fileName );
            return true;
        } catch (Exception) { }
        return false;
    }

    /// <summary>
    /// Reads in chunks of 1 MiB and stops at the first chunk shorter than that. For 2.5 MiB, the
    /// reads return 1, 1 and 0.5 MiB and end there. size is used only for logging. FileMode.Create
    /// truncates any existing file.
    /// </summary>
    private void downloadFile( IFileRetriever retriever, String fileToDownloadTo)
    {
        int offset = 0, RETRIEVE_SIZE = 1024 * 1024;
        int size = retriever.GetSize();
        using (var fs = new System.IO.FileStream(fileToDownloadTo, System.IO.FileMode.Create, System.IO.FileAccess.Write))
        {
            try {
                int readBytes;
                do {
                    byte[] buffer = retriever.GetBytes(offset, RETRIEVE_SIZE );

                    readBytes = buffer.Length;
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug( "retrieving " + RETRIEVE_SIZE + " at " + offset + "/" + size + "  --> " + readBytes + " bytes received for '" + retriever.GetName() + "'");
                    }
                    fs.Write(buffer, 0, readBytes);
                    offset += readBytes;
                } while ( readBytes >= RETRIEVE_SIZE );
                // TransferComplete is reached only after the last short chunk has been written.
                retriever.TransferComplete(0);
            } catch (Exception e)
            {
                throw new RuntimeException( "Could not transfer to file " + fileToDownloadTo, e );
            }
        }
    }

    public void deleteFile(string[] path, string fileName)
    {
        try {
            // Removes every stored version of the object, not just the newest.
            serviceHolder.storageService.DeleteObjectAllVersions( proTicket, path, fileName);
            return;
        } catch (Exception e) {
            throw new RuntimeException( "Could not delete file with path '" + getStoragePath( path, fileName ) + "': " + e.Message, e );
        }
    }

    /// <summary>
    /// Used only in error messages. It joins with the platform separator, e.g. {"a","b"} and
    /// "f.txt" give "a/b/f.txt" on Unix. An empty path gives "/f.txt".
    /// </summary>
    private string getStoragePath(string[] path, string fileName)
    {
        return string.Join( "" + System.IO.Path.DirectorySeparatorChar, path) + System.IO.Path.DirectorySeparatorChar + fileName;
    }
}
}
