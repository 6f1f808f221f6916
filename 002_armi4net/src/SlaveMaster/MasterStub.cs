/*
 * Client-side proxy for IMaster that turns each call into a request on one IRemoteObject. Each
 * method creates a result handler and requests method id 0 to 3: heartbeat, getVersion,
 * registerSlave and unregisterSlave in that order. It then writes its arguments by position into
 * the method's InArg scope and calls execute. The matching nested handler reads the OutArg scope
 * in complete, and only getVersion's handler extracts a value.
 */
using System;

namespace armi4net.SlaveMaster
{
	class MasterStub : IMaster
	{
		private class heartbeat_Result : BaseCompletionHandler
		{
			public override void complete(IPacketExtractor pe)
			{
				pe.enterScope(MasterIds.Method.heartbeat.OutArg.Names);
				pe.leaveScope();
			}
		}

		private class getVersion_Result : BaseCompletionHandler
		{
			public string returnValue;

			public override void complete(IPacketExtractor pe)
			{
				pe.enterScope(MasterIds.Method.getVersion.OutArg.Names);
				pe.extractString(0, ref returnValue);
				pe.leaveScope();
			}
		}

		private class registerSlave_Result : BaseCompletionHandler
		{
			public override void complete(IPacketExtractor pe)
			{
				pe.enterScope(MasterIds.Method.registerSlave.OutArg.Names);
				pe.leaveScope();
			}
		}

		private class unregisterSlave_Result : BaseCompletionHandler
		{
			public override void complete(IPacketExtractor pe)
			{
				pe.enterScope(MasterIds.Method.unregisterSlave.OutArg.Names);
				pe.leaveScope();
			}
		}

		private IRemoteObject remoteObject;

		public void heartbeat()
		{
			heartbeat_Result completionHandler = new heartbeat_Result();
			IRemoteRequest remoteRequest = remoteObject.createRequest(
					  0,
					  completionHandler);
			IPacketInserter pi = remoteRequest.getPacketInserter();
			pi.enterScope(MasterIds.Method.heartbeat.InArg.Names);
			pi.leaveScope();
			remoteRequest.execute();
		}

		public string getVersion()
		{
			getVersion_Result completionHandler = new getVersion_Result();
			IRemoteRequest remoteRequest = remoteObject.createRequest(
					  1,
					  completionHandler);
			IPacketInserter pi = remoteRequest.getPacketInserter();
			pi.enterScope(MasterIds.Method.getVersion.InArg.Names);
			pi.leaveScope();
			remoteRequest.execute();
			// If complete has not run by the time execute returns, this is still the default null.
			return completionHandler.returnValue;
		}

		public void registerSlave(ISlave slave, string slaveId)
		{
			registerSlave_Result completionHandler = new registerSlave_Result();
			IRemoteRequest remoteRequest = remoteObject.createRequest(
					  2,
					  completionHandler);
			IPacketInserter pi = remoteRequest.getPacketInserter();
			pi.enterScope(MasterIds.Method.registerSlave.InArg.Names);
			// Positions 0 and 1 within the registerSlave InArg scope; the reply side reads an
			// empty OutArg scope.
			pi.insertObject<ISlave>(0, slave);
			pi.insertString(1, slaveId);
			pi.leaveScope();
			remoteRequest.execute();
		}

		public void unregisterSlave(string slaveId)
		{
			unregisterSlave_Result completionHandler = new unregisterSlave_Result();
			IRemoteRequest remoteRequest = remoteObject.createRequest(
					  3,
					  completionHandler);
			IPacketInserter pi = remoteRequest.getPacketInserter();
			pi.enterScope(MasterIds.Method.unregisterSlave.InArg.Names);
			pi.insertString(0, slaveId);
			pi.leaveScope();
			remoteRequest.execute();
		}

		public MasterStub(IRemoteObject remoteObject)
		{
			this.remoteObject = remoteObject;
		}

		public IRemoteObject getRemoteObject()
		{
			return remoteObject;
		}

		public int getLocalObjectId()
		{
			return remoteObject.getLocalObjectId();
		}

		public bool refersToSameObject(IObject otherObject)
		{
			try
			{
				// A non-MasterStub argument throws InvalidCastException, and a null argument
				// throws NullReferenceException on other.remoteObject; both are caught and give
				// false.
				MasterStub other = (MasterStub)otherObject;
				return remoteObject.refersToSame(other.remoteObject);
			}
			catch (Exception)
			{ // bad cast exception?
				return false;
			}
		}

		public string generatedVersion()
		{
			return "029dc229f73131ecc851176cd2aa0d1334454e23";
		}

		public bool hasSameVersion()
		{
			// Costs one remote getVersion call. String.Equals gives false when the reply is null
			// and otherwise compares the reply with the fixed string from generatedVersion.
			return String.Equals(getVersion(), this.generatedVersion());
		}
	}
}
