/*
 * Callbacks for service activation, deactivation and master heartbeat outcome, passed to
 * ICore.run.
 */
namespace armi4net

{
	public interface ISlaveProcess
	{
		void onActivateServices(ICore theCore);

		void onDeactivateServices(ICore theCore);

		void onMasterHeartbeat();

		void onMasterHeartbeatFail();
	}
}
