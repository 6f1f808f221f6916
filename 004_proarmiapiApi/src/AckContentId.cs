/*
 * Holds a three-field record of two ints and a string, and writes it to or reads it from an
 * armi4net packet. AckContent implements IRecord: insertSelf and extractSelf each open a scope
 * with the name list from AckContentIds, visit the fields in the same order by numeric ID, and
 * then close the scope. AckContentIds supplies only those names and IDs.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>AckContent record prototype.</summary>
    public class AckContent : IRecord
    {
        public int reference;
        public int returnValue;
        public string errorMessage;

        /// <summary>
        /// Defaults are zero and the empty string, so a fresh record has no null field.
        /// </summary>
        public AckContent()
        {
            reference = 0;
            returnValue = 0;
            errorMessage = "";
        }

        /// <summary>
        /// Mirrors insertSelf field for field; the enterScope and leaveScope calls must stay
        /// paired.
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractInt(AckContentIds.Field.ID.reference, ref reference);
            pe.extractInt(AckContentIds.Field.ID.returnValue, ref returnValue);
            pe.extractString(AckContentIds.Field.ID.errorMessage, ref errorMessage);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertInt(AckContentIds.Field.ID.reference, reference);
            pi.insertInt(AckContentIds.Field.ID.returnValue, returnValue);
            pi.insertString(AckContentIds.Field.ID.errorMessage, errorMessage);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return AckContentIds.Field.Names;
        }
    }

/// <summary>Identifiers for AckContent.</summary>
class AckContentIds
{
	public AckContentIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Each ID value is the index of its name here: Names[2] is "errorMessage" and
		/// ID.errorMessage is 2, so a new field needs both entries at matching positions.
		/// </summary>
		public static string[] Names =
        {
			"reference",
			"returnValue",
			"errorMessage"
		};

		public static class ID
        {
			public const int reference = 0;
			public const int returnValue = 1;
			public const int errorMessage = 2;
		}
	}
}
}
