/*
 * Handle returned by ICore.addHeartbeatMonitor, exposing the watched object, its callback and
 * cancel.
 */
namespace armi4net

{
	public interface IHeartbeatMonitor
	{
		void cancel();

		IObject Object { get; }

		IHeartbeatMonitorCallback Callback { get; }
	}
}
