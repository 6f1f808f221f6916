/*
 * Exposes a connection's local and remote URIs together with its ICore.
 */
namespace armi4net

{
	public interface IConnection
	{
		string LocalURI { get; }
		string RemoteURI { get; }
		ICore Core { get; }
	}
}
