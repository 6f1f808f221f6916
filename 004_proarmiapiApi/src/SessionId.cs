/*
 * Identifies a session by three strings and moves them through an armi4net packet. Session's
 * insertSelf and extractSelf open the SessionIds scope, handle sessionID, clientQueueID and
 * workerQueueID by ID in that order, and close it. The service stub returns this record from
 * NewSession and sends it back to StartSession, InterruptSession and SetRequestInfo.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>Session record prototype.</summary>
    public class Session : IRecord
    {
        public string sessionID;
        public string clientQueueID;
        public string workerQueueID;

        /// <summary>
        /// All three identifiers start empty rather than null.
        /// </summary>
        public Session()
        {
            sessionID = "";
            clientQueueID = "";
            workerQueueID = "";
        }

        /// <summary>
        /// Uses the same IDs and the same order as insertSelf.
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(SessionIds.Field.ID.sessionID, ref sessionID);
            pe.extractString(SessionIds.Field.ID.clientQueueID, ref clientQueueID);
            pe.extractString(SessionIds.Field.ID.workerQueueID, ref workerQueueID);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(SessionIds.Field.ID.sessionID, sessionID);
            pi.insertString(SessionIds.Field.ID.clientQueueID, clientQueueID);
            pi.insertString(SessionIds.Field.ID.workerQueueID, workerQueueID);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return SessionIds.Field.Names;
        }
    }

/// <summary>Identifiers for Session.</summary>
class SessionIds
{
	public SessionIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Positions 0, 1 and 2 match the ID constants sessionID, clientQueueID and workerQueueID.
		/// </summary>
		public static string[] Names =
        {
			"sessionID",
			"clientQueueID",
			"workerQueueID"
		};

		public static class ID
        {
			public const int sessionID = 0;
			public const int clientQueueID = 1;
			public const int workerQueueID = 2;
		}
	}
}
}
