/*
 * Holds a two-field record, an int and a string, and moves it in and out of an armi4net packet.
 * AckRef's insertSelf and extractSelf scope the fields with AckRefIds.Field.Names and address each
 * one by its ID constant, in the same order both ways.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>AckRef record prototype.</summary>
    public class AckRef : IRecord
    {
        public int reference;
        public string ackQueue;

        /// <summary>
        /// Starts at zero and the empty string, so nothing is null before the first extract.
        /// </summary>
        public AckRef()
        {
            reference = 0;
            ackQueue = "";
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractInt(AckRefIds.Field.ID.reference, ref reference);
            pe.extractString(AckRefIds.Field.ID.ackQueue, ref ackQueue);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertInt(AckRefIds.Field.ID.reference, reference);
            pi.insertString(AckRefIds.Field.ID.ackQueue, ackQueue);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return AckRefIds.Field.Names;
        }
    }

/// <summary>Identifiers for AckRef.</summary>
class AckRefIds
{
	public AckRefIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Position 0 is "reference" and position 1 is "ackQueue", matching the ID constants below.
		/// </summary>
		public static string[] Names =
        {
			"reference",
			"ackQueue"
		};

		public static class ID
        {
			public const int reference = 0;
			public const int ackQueue = 1;
		}
	}
}
}
