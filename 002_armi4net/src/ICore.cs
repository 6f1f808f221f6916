/*
 * Central entry point of the runtime. It turns URIs into remote objects and object registers,
 * activates and deactivates hosted skeletons, starts and stops listen services, adds heartbeat
 * monitors, converts records to and from bytes by protocol name, and builds typed stubs from
 * remote objects.
 */
namespace armi4net

{
	public interface ICore
	{
		void shutdown();

		void flushAndShutdown();

		IRemoteObject uri2object(string strURI, string strOptions);

		IRemoteObject uri2object(string strURI);

		void activate(ISkeletonObject hostedObj);

		void deactivate(ISkeletonObject hostedObj);

		IConnectionService startListenService(string strBindURI, string strBindOptions);

		IConnectionService startListenService(string strBindURI);

		IConnectionService getListenService(string strBindURI); // returns the active listen service for strBindURI

		void stopListenServices();

		IObjectRegister getRemoteObjectRegister(string strURI, string strOptions);

		IObjectRegister getRemoteObjectRegister(string strURI);

		IObjectRegistrar getObjectRegistrar();

		/// <summary>
		/// Ties a local IObject and its IRemoteObject to one IHeartbeatMonitorCallback and returns
		/// a handle that can cancel it.
		/// </summary>
		IHeartbeatMonitor addHeartbeatMonitor(IObject theObject, IRemoteObject remoteObject,
		                                      IHeartbeatMonitorCallback hmcb);

		/// <summary>
		/// strPacketProtocol picks the encoding by name; the out array receives the encoded record,
		/// and loadRecord takes such an array with the same protocol name to fill a record.
		/// </summary>
		void storeRecord(IRecord record, out byte[] arrayBytes, string strPacketProtocol);

		void loadRecord(IRecord record, byte[] arrayBytes, string strPacketProtocol);

		IConfig getConfig();

		IChildProcessFactory getChildProcessFactory();

		int run(ISlaveProcess slaveProcess);

		void extractStub<T>(IPacketExtractor pe, int id, ref T val) where T : IObject;

		/// <summary>
		/// The constraint T : IObject means every stub built here also offers getLocalObjectId,
		/// heartbeat and refersToSameObject.
		/// </summary>
		T createStub<T>(IRemoteObject robj) where T : IObject;
	}
}
