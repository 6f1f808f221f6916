/*
 * Looks up an IRemoteObject by name, as returned by ICore.getRemoteObjectRegister.
 */
namespace armi4net

{
	public interface IObjectRegister
	{
		IRemoteObject lookupRemoteObject(string name);
	}
}
