/*
 * Identifies a message with three strings and moves them in and out of an armi4net packet.
 * MessageId's insertSelf and extractSelf open the scope named by MessageIdIds.Field.Names, read or
 * write connectionId, queueId and msgId by ID in that order, and close the scope. MessageData
 * embeds this record.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>MessageId record prototype.</summary>
    public class MessageId : IRecord
    {
        public string connectionId;
        public string queueId;
        public string msgId;

        /// <summary>
        /// All three strings start empty rather than null.
        /// </summary>
        public MessageId()
        {
            connectionId = "";
            queueId = "";
            msgId = "";
        }

        /// <summary>
        /// Reads the three strings in the order and under the IDs that insertSelf uses.
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(MessageIdIds.Field.ID.connectionId, ref connectionId);
            pe.extractString(MessageIdIds.Field.ID.queueId, ref queueId);
            pe.extractString(MessageIdIds.Field.ID.msgId, ref msgId);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(MessageIdIds.Field.ID.connectionId, connectionId);
            pi.insertString(MessageIdIds.Field.ID.queueId, queueId);
            pi.insertString(MessageIdIds.Field.ID.msgId, msgId);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return MessageIdIds.Field.Names;
        }
    }

/// <summary>Identifiers for MessageId.</summary>
class MessageIdIds
{
	public MessageIdIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Name positions 0 to 2 line up with the ID constants below.
		/// </summary>
		public static string[] Names =
        {
			"connectionId",
			"queueId",
			"msgId"
		};

		public static class ID
        {
			public const int connectionId = 0;
			public const int queueId = 1;
			public const int msgId = 2;
		}
	}
}
}
