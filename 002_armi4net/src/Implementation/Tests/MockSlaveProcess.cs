/*
 * Implements ISlaveProcess with empty callbacks, so a core running it reacts to no activation,
 * deactivation or master heartbeat event.
 */
namespace armi4net.Implementation.Tests
{
	internal class MockSlaveProcess : ISlaveProcess
	{

		// ISlaveProcess:

		public void onActivateServices(ICore theCore)
		{
		}

		public void onDeactivateServices(ICore theCore)
		{
		}

		public void onMasterHeartbeat()
		{
		}

		public void onMasterHeartbeatFail()
		{
		}
	}
}
