/*
 * Heartbeat outcome callbacks per object; heartbeatFail alone returns a bool to its caller.
 */
namespace armi4net

{
	public interface IHeartbeatMonitorCallback
	{
		void heartbeatSuccess(IObject theObject);

		bool heartbeatFail(IObject theObject);

		void heartbeatCancelled(IObject theObject);
	}
}
