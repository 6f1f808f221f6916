/*
 * Name-keyed registration, lookup and removal of local IObject instances.
 */
namespace armi4net

{
	public interface IObjectRegistrar
	{
		IObject lookupObject(string strName);

		void registerObject(string strName, IObject service);

		void unregisterObject(string strName);
	}
}
