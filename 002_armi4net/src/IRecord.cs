/*
 * A record writes itself through an inserter, reads itself through an extractor, and names its
 * field scope.
 */
namespace armi4net

{
	public interface IRecord
	{
		void extractSelf(IPacketExtractor pe);

		void insertSelf(IPacketInserter pi);

		string[] getFieldNameScope();
	}
}
