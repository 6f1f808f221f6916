/*
 * Carries the details of one request as seven strings and three ints, and serialises them with
 * armi4net. RequestInfo's insertSelf and extractSelf enter the scope from RequestInfoIds, handle
 * the ten fields by ID in a single fixed order, and leave the scope. The strings go through the
 * string calls and timeOut, errorCode and status through the int calls. SetRequestInfo in the
 * service stub sends this record, and SessionInfo embeds it.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>RequestInfo record prototype.</summary>
    public class RequestInfo : IRecord
    {
        public string clientReference;
        public string description;
        public string procedure;
        public int timeOut;
        public string inputDataVersion;
        public string outputDataVersion;
        public string logFileVersion;
        public string errorMessage;
        public int errorCode;
        public int status;

        /// <summary>
        /// Strings start empty and the three ints start at zero, so a fresh record has no null
        /// field.
        /// </summary>
        public RequestInfo()
        {
            clientReference = "";
            description = "";
            procedure = "";
            timeOut = 0;
            inputDataVersion = "";
            outputDataVersion = "";
            logFileVersion = "";
            errorMessage = "";
            errorCode = 0;
            status = 0;
        }

        /// <summary>
        /// The read order must match the write order in insertSelf; both run clientReference (ID 0)
        /// through status (ID 9).
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(RequestInfoIds.Field.ID.clientReference, ref clientReference);
            pe.extractString(RequestInfoIds.Field.ID.description, ref description);
            pe.extractString(RequestInfoIds.Field.ID.procedure, ref procedure);
            // timeOut is the first of the three int fields, at ID 3, between procedure and
            // inputDataVersion.
            pe.extractInt(RequestInfoIds.Field.ID.timeOut, ref timeOut);
            pe.extractString(RequestInfoIds.Field.ID.inputDataVersion, ref inputDataVersion);
            pe.extractString(RequestInfoIds.Field.ID.outputDataVersion, ref outputDataVersion);
            pe.extractString(RequestInfoIds.Field.ID.logFileVersion, ref logFileVersion);
            pe.extractString(RequestInfoIds.Field.ID.errorMessage, ref errorMessage);
            // errorCode (ID 8) and status (ID 9) close the record as ints.
            pe.extractInt(RequestInfoIds.Field.ID.errorCode, ref errorCode);
            pe.extractInt(RequestInfoIds.Field.ID.status, ref status);
            pe.leaveScope();
        }

        /// <summary>
        /// Writes all ten fields unconditionally, empty strings and zeros included.
        /// </summary>
        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(RequestInfoIds.Field.ID.clientReference, clientReference);
            pi.insertString(RequestInfoIds.Field.ID.description, description);
            pi.insertString(RequestInfoIds.Field.ID.procedure, procedure);
            pi.insertInt(RequestInfoIds.Field.ID.timeOut, timeOut);
            pi.insertString(RequestInfoIds.Field.ID.inputDataVersion, inputDataVersion);
            pi.insertString(RequestInfoIds.Field.ID.outputDataVersion, outputDataVersion);
            pi.insertString(RequestInfoIds.Field.ID.logFileVersion, logFileVersion);
            pi.insertString(RequestInfoIds.Field.ID.errorMessage, errorMessage);
            pi.insertInt(RequestInfoIds.Field.ID.errorCode, errorCode);
            pi.insertInt(RequestInfoIds.Field.ID.status, status);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return RequestInfoIds.Field.Names;
        }
    }

/// <summary>Identifiers for RequestInfo.</summary>
class RequestInfoIds
{
	public RequestInfoIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Ten names in ID order; index 7 is "errorMessage", matching ID.errorMessage.
		/// </summary>
		public static string[] Names =
        {
			"clientReference",
			"description",
			"procedure",
			"timeOut",
			"inputDataVersion",
			"outputDataVersion",
			"logFileVersion",
			"errorMessage",
			"errorCode",
			"status"
		};

		public static class ID
        {
			/// <summary>
			/// Each constant is its name's index in Names; a new field needs the next free number,
			/// 10, and a name at that position.
			/// </summary>
			public const int clientReference = 0;
			public const int description = 1;
			public const int procedure = 2;
			public const int timeOut = 3;
			public const int inputDataVersion = 4;
			public const int outputDataVersion = 5;
			public const int logFileVersion = 6;
			public const int errorMessage = 7;
			public const int errorCode = 8;
			public const int status = 9;
		}
	}
}
}
