/*
 * Holds three strings, name, version and serviceName, and writes or reads them through an armi4net
 * packet. Project's insertSelf and extractSelf scope the fields with ProjectIds.Field.Names and
 * take them in ID order. NewSession in the service stub sends this record, and SessionInfo embeds
 * it.
 */
namespace proarmiapi.Api
{
    using armi4net;

    /// <summary>Project record prototype.</summary>
    public class Project : IRecord
    {
        public string name;
        public string version;
        public string serviceName;

        /// <summary>
        /// The three strings start empty, so a default Project serialises without null fields.
        /// </summary>
        public Project()
        {
            name = "";
            version = "";
            serviceName = "";
        }

        /// <summary>
        /// Mirrors insertSelf: the same IDs in the same order, with one scope opened and one
        /// closed.
        /// </summary>
        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractString(ProjectIds.Field.ID.name, ref name);
            pe.extractString(ProjectIds.Field.ID.version, ref version);
            pe.extractString(ProjectIds.Field.ID.serviceName, ref serviceName);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertString(ProjectIds.Field.ID.name, name);
            pi.insertString(ProjectIds.Field.ID.version, version);
            pi.insertString(ProjectIds.Field.ID.serviceName, serviceName);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return ProjectIds.Field.Names;
        }
    }

/// <summary>Identifiers for Project.</summary>
class ProjectIds
{
	public ProjectIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Positions 0 to 2 correspond to ID.name, ID.version and ID.serviceName.
		/// </summary>
		public static string[] Names =
        {
			"name",
			"version",
			"serviceName"
		};

		public static class ID
        {
			public const int name = 0;
			public const int version = 1;
			public const int serviceName = 2;
		}
	}
}
}
