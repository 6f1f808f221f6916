namespace rapi4net.RAPI {
	using System;
	using armi4net;

	/// <summary>
	/// ARMI client side Remote Stub class representing Procedure.
	/// 
	/// GENERATED CODE - DO NOT EDIT
	/// </summary>
	internal class ProcedureStub : IProcedure {
		private IRemoteObject remoteObject;

		public void heartbeat() {
			heartbeat_Result callback = new heartbeat_Result();
			IRemoteRequest request = remoteObject.createRequest(0, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(ProcedureIds.Method.heartbeat.InArg.Names);
			inserter.leaveScope();
			request.execute();
		}

		private class heartbeat_Result : BaseCompletionHandler {
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(ProcedureIds.Method.heartbeat.OutArg.Names);
				pe.leaveScope();
			}
		}

		public string getVersion() {
			getVersion_Result callback = new getVersion_Result();
			IRemoteRequest request = remoteObject.createRequest(1, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(ProcedureIds.Method.getVersion.InArg.Names);
			inserter.leaveScope();
			request.execute();
			return callback.returnValue;
		}

		private class getVersion_Result : BaseCompletionHandler {
			public string returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(ProcedureIds.Method.getVersion.OutArg.Names);
				pe.extractString(0, ref returnValue);
				pe.leaveScope();
			}
		}

		public int initProcedure(IProcedureCallBack idCallBack, ref Status status) {
			initProcedure_Result callback = new initProcedure_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(2, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(ProcedureIds.Method.initProcedure.InArg.Names);
			inserter.insertObject<IProcedureCallBack>(0, idCallBack);
			inserter.insertRecord(1, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
			return callback.returnValue;
		}

		private class initProcedure_Result : BaseCompletionHandler {
			public Status status;
			public int returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(ProcedureIds.Method.initProcedure.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.extractInt(1, ref returnValue);
				pe.leaveScope();
			}
		}

		public IData getArgument(int index, ref int type, ref string name, ref Status status) {
			getArgument_Result callback = new getArgument_Result();
			callback.type = type;
			callback.name = name;
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(3, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(ProcedureIds.Method.getArgument.InArg.Names);
			inserter.insertInt(0, index);
			inserter.insertInt(1, type);
			inserter.insertString(2, name);
			inserter.insertRecord(3, status);
			inserter.leaveScope();
			request.execute();
			type = callback.type;
			name = callback.name;
			status = callback.status;
			return callback.returnValue;
		}

		private class getArgument_Result : BaseCompletionHandler {
			public int type;
			public string name;
			public Status status;
			public IData returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(ProcedureIds.Method.getArgument.OutArg.Names);
				pe.extractInt(0, ref type);
				pe.extractString(1, ref name);
				pe.extractRecord(2, ref status);
				pe.extractObject<IData>(3, ref returnValue);
				pe.leaveScope();
			}
		}

		public void run(int requestNr, string[] arguments) {
			try {
				IRemoteRequest request = remoteObject.createRequest(4, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(ProcedureIds.Method.run.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertStringSequence(1, arguments);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void cancelRun() {
			try {
				IRemoteRequest request = remoteObject.createRequest(5, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(ProcedureIds.Method.cancelRun.InArg.Names);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void close() {
			try {
				IRemoteRequest request = remoteObject.createRequest(6, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(ProcedureIds.Method.close.InArg.Names);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public ProcedureStub(IRemoteObject remoteObject) {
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
				ProcedureStub otherStub = (ProcedureStub)otherObject;
				return remoteObject.refersToSame(otherStub.remoteObject);
			} catch (Exception) {
				return false;
			}
		}

		public string generatedVersion() {
			return "df961b9e39484bb4c087f21751f90146dc6e98d8";
		}

		public bool hasSameVersion() {
			return getVersion() == generatedVersion();
		}
	}
}
