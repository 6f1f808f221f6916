/*
 * Describes an entry with two strings, an int count, a string array and a trailing string, and
 * serialises it through armi4net. BucketInfo pairs insertSelf with extractSelf: both enter the
 * scope named by BucketInfoIds.Field.Names, handle the five fields by ID in one fixed order, and
 * leave the scope. BucketInfoIds holds the names and the IDs 0 through 4.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>BucketInfo record prototype.</summary>
    public class BucketInfo : IRecord
    {
        public string id;
        public string label;
        public int objects;
        public string[] path;
        public string createDate;

        /// <summary>
        /// path starts as a zero-length array rather than null; the other fields start empty or at
        /// zero.
        /// </summary>
        public BucketInfo()
        {
            id = "";
            label = "";
            objects = 0;
            path = new string[0];
            createDate = "";
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(BucketInfoIds.Field.ID.id, ref id);
            pe.extractString(BucketInfoIds.Field.ID.label, ref label);
            pe.extractInt(BucketInfoIds.Field.ID.objects, ref objects);
            // path is the only sequence field here and uses the string-sequence call rather than
            // extractString.
            pe.extractStringSequence(BucketInfoIds.Field.ID.path, ref path);
            pe.extractString(BucketInfoIds.Field.ID.createDate, ref createDate);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(BucketInfoIds.Field.ID.id, id);
            pi.insertString(BucketInfoIds.Field.ID.label, label);
            pi.insertInt(BucketInfoIds.Field.ID.objects, objects);
            // Writes the whole path array as one field at ID 3.
            pi.insertStringSequence(BucketInfoIds.Field.ID.path, path);
            pi.insertString(BucketInfoIds.Field.ID.createDate, createDate);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return BucketInfoIds.Field.Names;
        }
    }

/// <summary>Identifiers for BucketInfo.</summary>
class BucketInfoIds
{
	public BucketInfoIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Five names in ID order; the array's position for a name must equal that name's constant
		/// in ID, e.g. "path" sits at index 3.
		/// </summary>
		public static string[] Names =
        {
			"id",
			"label",
			"objects",
			"path",
			"createDate"
		};

		public static class ID
        {
			public const int id = 0;
			public const int label = 1;
			public const int objects = 2;
			public const int path = 3;
			public const int createDate = 4;
		}
	}
}
}
