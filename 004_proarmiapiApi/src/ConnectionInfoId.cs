/*
 * Pairs a string id with a reference to a remote IMessageListenerService and moves both through an
 * armi4net packet. ConnectionInfo writes and reads its two fields in the same order inside the
 * scope named by ConnectionInfoIds.Field.Names. Unlike the other fields, the remote one goes
 * through the object calls rather than the value calls.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>ConnectionInfo record prototype.</summary>
    public class ConnectionInfo : IRecord
    {
        public string id;
        public IMessageListenerService remote;

        public ConnectionInfo()
        {
            id = "";
            // remote starts as null, unlike the string field, so code must check it before calling
            // through it.
            remote = null;
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(ConnectionInfoIds.Field.ID.id, ref id);
            // The interface type is given explicitly, so the extractor returns the reference as an
            // IMessageListenerService.
            pe.extractObject<IMessageListenerService>(ConnectionInfoIds.Field.ID.remote, ref remote);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(ConnectionInfoIds.Field.ID.id, id);
            pi.insertObject<IMessageListenerService>(ConnectionInfoIds.Field.ID.remote, remote);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return ConnectionInfoIds.Field.Names;
        }
    }

/// <summary>Identifiers for ConnectionInfo.</summary>
class ConnectionInfoIds
{
	public ConnectionInfoIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Index 0 is "id" and index 1 is "remote", in the same order as the ID constants.
		/// </summary>
		public static string[] Names =
        {
			"id",
			"remote"
		};

		public static class ID
        {
			public const int id = 0;
			public const int remote = 1;
		}
	}
}
}
