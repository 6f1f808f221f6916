/*
 * Gathers the state of a session: nested Session, User, Project and RequestInfo records plus a
 * create time, three ints and a license-profile string. SessionInfo's insertSelf and extractSelf
 * enter the SessionInfoIds scope, pass the four nested records to the record calls and the plain
 * values to the string and int calls, all by ID in one fixed order, and then leave the scope.
 * RetrieveSessionInfo and RetrieveSessions in the service stub return this record.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>SessionInfo record prototype.</summary>
    public class SessionInfo : IRecord
    {
        public Session session;
        public User owner;
        public Project project;
        public string createTime;
        public int queueTime;
        public int runTime;
        public int status;
        public RequestInfo requestInfo;
        public string licenseProfile;

        /// <summary>
        /// Builds a new instance of each nested record, so every SessionInfo owns separate children
        /// and no reference field is null.
        /// </summary>
        public SessionInfo()
        {
            session = new Session();
            owner = new User();
            project = new Project();
            createTime = "";
            queueTime = 0;
            runTime = 0;
            status = 0;
            requestInfo = new RequestInfo();
            licenseProfile = "";
        }

        /// <summary>
        /// The three nested records come first (IDs 0 to 2), then the scalars, then requestInfo at
        /// ID 7 and licenseProfile last at ID 8.
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractRecord<Session>(SessionInfoIds.Field.ID.session, ref session);
            pe.extractRecord<User>(SessionInfoIds.Field.ID.owner, ref owner);
            pe.extractRecord<Project>(SessionInfoIds.Field.ID.project, ref project);
            pe.extractString(SessionInfoIds.Field.ID.createTime, ref createTime);
            pe.extractInt(SessionInfoIds.Field.ID.queueTime, ref queueTime);
            pe.extractInt(SessionInfoIds.Field.ID.runTime, ref runTime);
            pe.extractInt(SessionInfoIds.Field.ID.status, ref status);
            // requestInfo sits between the ints and licenseProfile; moving it would have to be
            // done in insertSelf, in Names and in ID alike.
            pe.extractRecord<RequestInfo>(SessionInfoIds.Field.ID.requestInfo, ref requestInfo);
            pe.extractString(SessionInfoIds.Field.ID.licenseProfile, ref licenseProfile);
            pe.leaveScope();
        }

        /// <summary>
        /// Writes every field unconditionally, nested records included, in the same order that
        /// extractSelf reads them.
        /// </summary>
        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertRecord(SessionInfoIds.Field.ID.session, session);
            pi.insertRecord(SessionInfoIds.Field.ID.owner, owner);
            pi.insertRecord(SessionInfoIds.Field.ID.project, project);
            pi.insertString(SessionInfoIds.Field.ID.createTime, createTime);
            pi.insertInt(SessionInfoIds.Field.ID.queueTime, queueTime);
            pi.insertInt(SessionInfoIds.Field.ID.runTime, runTime);
            pi.insertInt(SessionInfoIds.Field.ID.status, status);
            pi.insertRecord(SessionInfoIds.Field.ID.requestInfo, requestInfo);
            pi.insertString(SessionInfoIds.Field.ID.licenseProfile, licenseProfile);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return SessionInfoIds.Field.Names;
        }
    }

/// <summary>Identifiers for SessionInfo.</summary>
class SessionInfoIds
{
	public SessionInfoIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Nine names in ID order; "requestInfo" at index 7 matches ID.requestInfo.
		/// </summary>
		public static string[] Names =
        {
			"session",
			"owner",
			"project",
			"createTime",
			"queueTime",
			"runTime",
			"status",
			"requestInfo",
			"licenseProfile"
		};

		public static class ID
        {
			public const int session = 0;
			public const int owner = 1;
			public const int project = 2;
			public const int createTime = 3;
			public const int queueTime = 4;
			public const int runTime = 5;
			public const int status = 6;
			public const int requestInfo = 7;
			public const int licenseProfile = 8;
		}
	}
}
}
