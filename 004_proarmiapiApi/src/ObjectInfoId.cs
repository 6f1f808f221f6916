/*
 * Describes an entry with six strings, a string-array path and an int count, and serialises it
 * through armi4net. ObjectInfo's insertSelf and extractSelf both enter the scope from
 * ObjectInfoIds, handle the seven fields by ID in one fixed order, and leave the scope.
 * ObjectInfoIds keeps the field names and the IDs 0 through 6 in step.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>ObjectInfo record prototype.</summary>
    public class ObjectInfo : IRecord
    {
        public string id;
        public string label;
        public string[] path;
        public string fileName;
        public string type;
        public int versions;
        public string lastVersionID;

        /// <summary>
        /// Every string starts empty, path starts as a zero-length array and versions as zero, so
        /// no field is null.
        /// </summary>
        public ObjectInfo()
        {
            id = "";
            label = "";
            path = new string[0];
            fileName = "";
            type = "";
            versions = 0;
            lastVersionID = "";
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(ObjectInfoIds.Field.ID.id, ref id);
            pe.extractString(ObjectInfoIds.Field.ID.label, ref label);
            // path is the only sequence here; it is read with the string-sequence call at ID 2.
            pe.extractStringSequence(ObjectInfoIds.Field.ID.path, ref path);
            pe.extractString(ObjectInfoIds.Field.ID.fileName, ref fileName);
            pe.extractString(ObjectInfoIds.Field.ID.type, ref type);
            // versions is the only int field, at ID 5.
            pe.extractInt(ObjectInfoIds.Field.ID.versions, ref versions);
            pe.extractString(ObjectInfoIds.Field.ID.lastVersionID, ref lastVersionID);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(ObjectInfoIds.Field.ID.id, id);
            pi.insertString(ObjectInfoIds.Field.ID.label, label);
            // Writes path as a single string-sequence field between label and fileName.
            pi.insertStringSequence(ObjectInfoIds.Field.ID.path, path);
            pi.insertString(ObjectInfoIds.Field.ID.fileName, fileName);
            pi.insertString(ObjectInfoIds.Field.ID.type, type);
            pi.insertInt(ObjectInfoIds.Field.ID.versions, versions);
            pi.insertString(ObjectInfoIds.Field.ID.lastVersionID, lastVersionID);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return ObjectInfoIds.Field.Names;
        }
    }

/// <summary>Identifiers for ObjectInfo.</summary>
class ObjectInfoIds
{
	public ObjectInfoIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Seven names in ID order; for example "fileName" is at index 3, which matches
		/// ID.fileName.
		/// </summary>
		public static string[] Names =
        {
			"id",
			"label",
			"path",
			"fileName",
			"type",
			"versions",
			"lastVersionID"
		};

		public static class ID
        {
			public const int id = 0;
			public const int label = 1;
			public const int path = 2;
			public const int fileName = 3;
			public const int type = 4;
			public const int versions = 5;
			public const int lastVersionID = 6;
		}
	}
}
}
