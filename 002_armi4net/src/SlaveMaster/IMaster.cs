/*
 * Remote contract for registering and unregistering ISlave objects under a slave id.
 */
using System;

namespace armi4net.SlaveMaster
{
	interface IMaster : IObject
	{
		void registerSlave(ISlave slave, String slaveId);
		void unregisterSlave(String slaveId);
		String generatedVersion();
		bool hasSameVersion();
	}
}
