/*
 * Holds an int entity and two strings, environment and username, and serialises them with
 * armi4net. User's insertSelf and extractSelf open the scope named by UserIds.Field.Names, take
 * the three fields by ID in that order, and close the scope. SessionInfo embeds this record as its
 * owner.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>User record prototype.</summary>
    public class User : IRecord
    {
        public int entity;
        public string environment;
        public string username;

        /// <summary>
        /// entity starts at zero and the strings start empty, so a default User has no null field.
        /// </summary>
        public User()
        {
            entity = 0;
            environment = "";
            username = "";
        }

        /// <summary>
        /// Reads the int first and then the two strings, exactly as insertSelf writes them.
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractInt(UserIds.Field.ID.entity, ref entity);
            pe.extractString(UserIds.Field.ID.environment, ref environment);
            pe.extractString(UserIds.Field.ID.username, ref username);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertInt(UserIds.Field.ID.entity, entity);
            pi.insertString(UserIds.Field.ID.environment, environment);
            pi.insertString(UserIds.Field.ID.username, username);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return UserIds.Field.Names;
        }
    }

/// <summary>Identifiers for User.</summary>
class UserIds
{
	public UserIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Positions 0 to 2 line up with ID.entity, ID.environment and ID.username.
		/// </summary>
		public static string[] Names =
        {
			"entity",
			"environment",
			"username"
		};

		public static class ID
        {
			public const int entity = 0;
			public const int environment = 1;
			public const int username = 2;
		}
	}
}
}
