/*
 * Bundles a nested MessageId, a raw byte body and an int flags value, and serialises them with
 * armi4net. MessageData's insertSelf and extractSelf enter the MessageDataIds scope, handle
 * messageId as a nested record, the body as a byte sequence and flags as an int, and then leave
 * the scope.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>MessageData record prototype.</summary>
    public class MessageData : IRecord
    {
        public MessageId messageId;
        public byte[] messageBody;
        public int flags;

        /// <summary>
        /// Starts with a new MessageId and a zero-length body, so neither reference is null.
        /// </summary>
        public MessageData()
        {
            messageId = new MessageId();
            messageBody = new byte[0];
            flags = 0;
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            // The nested MessageId is read inside this record's scope at ID 0, before the body and
            // the flags.
            pe.extractRecord<MessageId>(MessageDataIds.Field.ID.messageId, ref messageId);
            pe.extractByteSequence(MessageDataIds.Field.ID.messageBody, ref messageBody);
            pe.extractInt(MessageDataIds.Field.ID.flags, ref flags);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertRecord(MessageDataIds.Field.ID.messageId, messageId);
            // The body goes out as one byte-sequence field at ID 1.
            pi.insertByteSequence(MessageDataIds.Field.ID.messageBody, messageBody);
            pi.insertInt(MessageDataIds.Field.ID.flags, flags);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return MessageDataIds.Field.Names;
        }
    }

/// <summary>Identifiers for MessageData.</summary>
class MessageDataIds
{
	public MessageDataIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Three names, where position equals ID: "messageId" 0, "messageBody" 1, "flags" 2.
		/// </summary>
		public static string[] Names =
        {
			"messageId",
			"messageBody",
			"flags"
		};

		public static class ID
        {
			public const int messageId = 0;
			public const int messageBody = 1;
			public const int flags = 2;
		}
	}
}
}
