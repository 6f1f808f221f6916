/*
 * Listen service returned by ICore.startListenService, with its URI, close, and a skeleton-to-URI
 * mapping.
 */
namespace armi4net

{
	public interface IConnectionService
	{
		string LocalURI { get; }
		void close();

		string object2uri(ISkeletonObject skeleton);
	}
}
