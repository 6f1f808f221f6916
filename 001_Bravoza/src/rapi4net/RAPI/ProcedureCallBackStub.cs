namespace rapi4net.RAPI {
	using System;
	using armi4net;

	/// <summary>
	/// ARMI client side Remote Stub class representing ProcedureCallBack.
	/// 
	/// GENERATED CODE - DO NOT EDIT
	/// </summary>
	internal class ProcedureCallBackStub : IProcedureCallBack {
		private IRemoteObject remoteObject;

		public void heartbeat() {
			heartbeat_Result callback = new heartbeat_Result();
			IRemoteRequest request = remoteObject.createRequest(0, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(ProcedureCallBackIds.Method.heartbeat.InArg.Names);
			inserter.leaveScope();
			request.execute();
		}

		private class heartbeat_Result : BaseCompletionHandler {
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(ProcedureCallBackIds.Method.heartbeat.OutArg.Names);
				pe.leaveScope();
			}
		}

		public string getVersion() {
			getVersion_Result callback = new getVersion_Result();
			IRemoteRequest request = remoteObject.createRequest(1, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(ProcedureCallBackIds.Method.getVersion.InArg.Names);
			inserter.leaveScope();
			request.execute();
			return callback.returnValue;
		}

		private class getVersion_Result : BaseCompletionHandler {
			public string returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(ProcedureCallBackIds.Method.getVersion.OutArg.Names);
				pe.extractString(0, ref returnValue);
				pe.leaveScope();
			}
		}

		public void onProcedureFinished(int requestNr, int result, Status status) {
			try {
				IRemoteRequest request = remoteObject.createRequest(2, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(ProcedureCallBackIds.Method.onProcedureFinished.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertInt(1, result);
				inserter.insertRecord(2, status);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void onProcedureCancelled(int requestNr) {
			try {
				IRemoteRequest request = remoteObject.createRequest(3, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(ProcedureCallBackIds.Method.onProcedureCancelled.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public ProcedureCallBackStub(IRemoteObject remoteObject) {
			this.remoteObject = remoteObject;
		}

		public IRemoteObject getRemoteObject() {
			return remoteObject;
		}

		public int getLocalObjectId() {
			return remoteObject.getLocalObjectId();
		}

		public bool refersToSameObject(IObject otherObject) {
			try {
				ProcedureCallBackStub otherStub = (ProcedureCallBackStub)otherObject;
				return remoteObject.refersToSame(otherStub.remoteObject);
			} catch (Exception) {
				return false;
			}
		}

		public string generatedVersion() {
			return "43976182e559804098fac6c9b5456e7c26b9ad5e";
		}

		public bool hasSameVersion() {
			return getVersion() == generatedVersion();
		}
	}
}
