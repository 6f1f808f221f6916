/*
 * Remote object that maps an object name to an integer id, plus version queries.
 */
namespace armi4net.internals

{
	internal interface IObjectStore : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		int getObjectId(string objectName);
	}
}
