/*
 * Carries one call request as a record: a method number, a string, a list of ValueArray arguments,
 * two ints, and nested AckRef and AckContent records. ClientRequest's insertSelf and extractSelf
 * enter the scope from ClientRequestIds, handle the seven fields by ID in the same order, and hand
 * nested records and the list to the packet's record calls. ClientRequestIds supplies the field
 * names and the IDs 0 through 6.
 */
namespace proarmiapi.Api
{
    using System.Collections;
    using System.Collections.Generic;
    using armi4net;

    /// <summary>ClientRequest record prototype.</summary>
    public class ClientRequest : IRecord
    {
        public int methodId;
        public string identifier;
        public IList<ValueArray> arguments;
        public int type;
        public int timeOut;
        public AckRef ack;
        public AckContent content;

        /// <summary>
        /// Creates a new empty list and new nested records, so every instance owns its own children
        /// and none of the fields is null.
        /// </summary>
        public ClientRequest()
        {
            methodId = 0;
            identifier = "";
            arguments = new List<ValueArray>();
            type = 0;
            timeOut = 0;
            ack = new AckRef();
            content = new AckContent();
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractInt(ClientRequestIds.Field.ID.methodId, ref methodId);
            pe.extractString(ClientRequestIds.Field.ID.identifier, ref identifier);
            // The argument list is passed by ref, so the extractor is free to replace the list
            // object that the constructor created.
            pe.extractRecordSequence<ValueArray>(ClientRequestIds.Field.ID.arguments, ref arguments);
            pe.extractInt(ClientRequestIds.Field.ID.type, ref type);
            pe.extractInt(ClientRequestIds.Field.ID.timeOut, ref timeOut);
            // The nested records are read inside this record's scope, at ID 5 for ack and ID 6 for
            // content.
            pe.extractRecord<AckRef>(ClientRequestIds.Field.ID.ack, ref ack);
            pe.extractRecord<AckContent>(ClientRequestIds.Field.ID.content, ref content);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertInt(ClientRequestIds.Field.ID.methodId, methodId);
            pi.insertString(ClientRequestIds.Field.ID.identifier, identifier);
            // Writes the whole ValueArray list as a single field at ID 2.
            pi.insertRecordSequence<ValueArray>(ClientRequestIds.Field.ID.arguments, arguments);
            pi.insertInt(ClientRequestIds.Field.ID.type, type);
            pi.insertInt(ClientRequestIds.Field.ID.timeOut, timeOut);
            // The type argument is inferred from ack, so AckRef is used here.
            pi.insertRecord(ClientRequestIds.Field.ID.ack, ack);
            pi.insertRecord(ClientRequestIds.Field.ID.content, content);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return ClientRequestIds.Field.Names;
        }
    }

/// <summary>Identifiers for ClientRequest.</summary>
class ClientRequestIds
{
	public ClientRequestIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Seven names in ID order; "ack" at index 5 and "content" at index 6 match the constants
		/// below.
		/// </summary>
		public static string[] Names =
        {
			"methodId",
			"identifier",
			"arguments",
			"type",
			"timeOut",
			"ack",
			"content"
		};

		public static class ID
        {
			public const int methodId = 0;
			public const int identifier = 1;
			public const int arguments = 2;
			public const int type = 3;
			public const int timeOut = 4;
			public const int ack = 5;
			public const int content = 6;
		}
	}
}
}
