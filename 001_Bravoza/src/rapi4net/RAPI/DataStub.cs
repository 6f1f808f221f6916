namespace rapi4net.RAPI {
	using System;
	using armi4net;

	/// <summary>
	/// ARMI client side Remote Stub class representing Data.
	/// 
	/// GENERATED CODE - DO NOT EDIT
	/// </summary>
	internal class DataStub : IData {
		private IRemoteObject remoteObject;

		public void heartbeat() {
			heartbeat_Result callback = new heartbeat_Result();
			IRemoteRequest request = remoteObject.createRequest(0, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.heartbeat.InArg.Names);
			inserter.leaveScope();
			request.execute();
		}

		private class heartbeat_Result : BaseCompletionHandler {
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.heartbeat.OutArg.Names);
				pe.leaveScope();
			}
		}

		public string getVersion() {
			getVersion_Result callback = new getVersion_Result();
			IRemoteRequest request = remoteObject.createRequest(1, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.getVersion.InArg.Names);
			inserter.leaveScope();
			request.execute();
			return callback.returnValue;
		}

		private class getVersion_Result : BaseCompletionHandler {
			public string returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.getVersion.OutArg.Names);
				pe.extractString(0, ref returnValue);
				pe.leaveScope();
			}
		}

		public DataInfo initData(IDataCallBack idCallBack, ref Status status) {
			initData_Result callback = new initData_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(2, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.initData.InArg.Names);
			inserter.insertObject<IDataCallBack>(0, idCallBack);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
			return callback.returnValue;
		}

		private class initData_Result : BaseCompletionHandler {
			public Status status;
			public DataInfo returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.initData.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.extractRecord(1, ref returnValue);
				pe.leaveScope();
			}
		}

		public SetDataInfo initSetData(IDataCallBack idCallBack, ref Status status) {
			initSetData_Result callback = new initSetData_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(3, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.initSetData.InArg.Names);
			inserter.insertObject<IDataCallBack>(0, idCallBack);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
			return callback.returnValue;
		}

		private class initSetData_Result : BaseCompletionHandler {
			public Status status;
			public SetDataInfo returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.initSetData.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.extractRecord(1, ref returnValue);
				pe.leaveScope();
			}
		}

		public void initScalar(ref Valuerecord defvalue, ref Valuerecord val, ref bool readOnly, ref Status status) {
			initScalar_Result callback = new initScalar_Result();
			callback.defvalue = defvalue;
			callback.val = val;
			callback.readOnly = readOnly;
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(4, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.initScalar.InArg.Names);
			inserter.insertRecord(0, defvalue);
			inserter.insertRecord(1, val);
			inserter.insertBool(2, readOnly);
			inserter.insertRecord(3, status);
			inserter.leaveScope();
			request.execute();
			defvalue = callback.defvalue;
			val = callback.val;
			readOnly = callback.readOnly;
			status = callback.status;
		}

		private class initScalar_Result : BaseCompletionHandler {
			public Valuerecord defvalue;
			public Valuerecord val;
			public bool readOnly;
			public Status status;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.initScalar.OutArg.Names);
				pe.extractRecord(0, ref defvalue);
				pe.extractRecord(1, ref val);
				pe.extractBool(2, ref readOnly);
				pe.extractRecord(3, ref status);
				pe.leaveScope();
			}
		}

		public IIterator openIterator(IIteratorCallBack iteratorCallBack, ref int blocksize, ref int dataversion, ref Status status) {
			openIterator_Result callback = new openIterator_Result();
			callback.blocksize = blocksize;
			callback.dataversion = dataversion;
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(5, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.openIterator.InArg.Names);
			inserter.insertObject<IIteratorCallBack>(0, iteratorCallBack);
			inserter.insertInt(0, blocksize);
			inserter.insertInt(1, dataversion);
			inserter.insertRecord(2, status);
			inserter.leaveScope();
			request.execute();
			blocksize = callback.blocksize;
			dataversion = callback.dataversion;
			status = callback.status;
			return callback.returnValue;
		}

		private class openIterator_Result : BaseCompletionHandler {
			public int blocksize;
			public int dataversion;
			public Status status;
			public IIterator returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.openIterator.OutArg.Names);
				pe.extractInt(0, ref blocksize);
				pe.extractInt(1, ref dataversion);
				pe.extractRecord(2, ref status);
				pe.extractObject<IIterator>(3, ref returnValue);
				pe.leaveScope();
			}
		}

		public IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack, Filter filter, ref int blocksize, ref int dataversion, ref Status status) {
			openFilteredIterator_Result callback = new openFilteredIterator_Result();
			callback.blocksize = blocksize;
			callback.dataversion = dataversion;
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(6, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.openFilteredIterator.InArg.Names);
			inserter.insertObject<IIteratorCallBack>(0, iteratorCallBack);
			inserter.insertRecord(1, filter);
			inserter.insertInt(0, blocksize);
			inserter.insertInt(1, dataversion);
			inserter.insertRecord(2, status);
			inserter.leaveScope();
			request.execute();
			blocksize = callback.blocksize;
			dataversion = callback.dataversion;
			status = callback.status;
			return callback.returnValue;
		}

		private class openFilteredIterator_Result : BaseCompletionHandler {
			public int blocksize;
			public int dataversion;
			public Status status;
			public IIterator returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.openFilteredIterator.OutArg.Names);
				pe.extractInt(0, ref blocksize);
				pe.extractInt(1, ref dataversion);
				pe.extractRecord(2, ref status);
				pe.extractObject<IIterator>(3, ref returnValue);
				pe.leaveScope();
			}
		}

		public int getCardinality(ref Status status) {
			getCardinality_Result callback = new getCardinality_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(7, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.getCardinality.InArg.Names);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
			return callback.returnValue;
		}

		private class getCardinality_Result : BaseCompletionHandler {
			public Status status;
			public int returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.getCardinality.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.extractInt(1, ref returnValue);
				pe.leaveScope();
			}
		}

		public void empty(ref Status status) {
			empty_Result callback = new empty_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(8, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.empty.InArg.Names);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
		}

		private class empty_Result : BaseCompletionHandler {
			public Status status;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.empty.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.leaveScope();
			}
		}

		public void getSetData(int requestNr) {
			try {
				IRemoteRequest request = remoteObject.createRequest(9, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.getSetData.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public string getRange(ref Status status) {
			getRange_Result callback = new getRange_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(10, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.getRange.InArg.Names);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
			return callback.returnValue;
		}

		private class getRange_Result : BaseCompletionHandler {
			public Status status;
			public string returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.getRange.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.extractString(1, ref returnValue);
				pe.leaveScope();
			}
		}

		public bool find(int[] tuple, ref Valuerecord val, ref Status status) {
			find_Result callback = new find_Result();
			callback.val = val;
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(11, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.find.InArg.Names);
			inserter.insertIntSequence(0, tuple);
			inserter.insertRecord(0, val);
			inserter.insertRecord(1, status);
			inserter.leaveScope();
			request.execute();
			val = callback.val;
			status = callback.status;
			return callback.returnValue;
		}

		private class find_Result : BaseCompletionHandler {
			public Valuerecord val;
			public Status status;
			public bool returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.find.OutArg.Names);
				pe.extractRecord(0, ref val);
				pe.extractRecord(1, ref status);
				pe.extractBool(2, ref returnValue);
				pe.leaveScope();
			}
		}

		public void setScalarValue(Valuerecord val, ref Status status) {
			setScalarValue_Result callback = new setScalarValue_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(12, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.setScalarValue.InArg.Names);
			inserter.insertRecord(0, val);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
		}

		private class setScalarValue_Result : BaseCompletionHandler {
			public Status status;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.setScalarValue.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.leaveScope();
			}
		}

		public void flushDoubles(int requestNr, int[] tuples, double[] values) {
			try {
				IRemoteRequest request = remoteObject.createRequest(13, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.flushDoubles.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertIntSequence(1, tuples);
				inserter.insertDoubleSequence(2, values);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void flushInts(int requestNr, int[] tuples, int[] values) {
			try {
				IRemoteRequest request = remoteObject.createRequest(14, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.flushInts.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertIntSequence(1, tuples);
				inserter.insertIntSequence(2, values);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void flushBools(int requestNr, int[] tuples, bool[] values) {
			try {
				IRemoteRequest request = remoteObject.createRequest(15, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.flushBools.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertIntSequence(1, tuples);
				inserter.insertBoolSequence(2, values);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void flushStrings(int requestNr, int[] tuples, string[] values) {
			try {
				IRemoteRequest request = remoteObject.createRequest(16, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.flushStrings.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertIntSequence(1, tuples);
				inserter.insertStringSequence(2, values);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void flushInserts(int requestNr, int[] elements, bool clearFirst) {
			try {
				IRemoteRequest request = remoteObject.createRequest(17, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.flushInserts.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertIntSequence(1, elements);
				inserter.insertBool(2, clearFirst);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public void flushDeletes(int requestNr, int[] elements) {
			try {
				IRemoteRequest request = remoteObject.createRequest(18, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.flushDeletes.InArg.Names);
				inserter.insertInt(0, requestNr);
				inserter.insertIntSequence(1, elements);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public IData openDataView(Filter filter, IDataCallBack idCallBack, ref Status status) {
			openDataView_Result callback = new openDataView_Result();
			callback.status = status;
			IRemoteRequest request = remoteObject.createRequest(19, callback);
			IPacketInserter inserter = request.getPacketInserter();
			inserter.enterScope(DataIds.Method.openDataView.InArg.Names);
			inserter.insertRecord(0, filter);
			inserter.insertObject<IDataCallBack>(1, idCallBack);
			inserter.insertRecord(0, status);
			inserter.leaveScope();
			request.execute();
			status = callback.status;
			return callback.returnValue;
		}

		private class openDataView_Result : BaseCompletionHandler {
			public Status status;
			public IData returnValue;
			public override void complete(IPacketExtractor pe) {
				pe.enterScope(DataIds.Method.openDataView.OutArg.Names);
				pe.extractRecord(0, ref status);
				pe.extractObject<IData>(1, ref returnValue);
				pe.leaveScope();
			}
		}

		public void close() {
			try {
				IRemoteRequest request = remoteObject.createRequest(20, null);
				IPacketInserter inserter = request.getPacketInserter();
				inserter.enterScope(DataIds.Method.close.InArg.Names);
				inserter.leaveScope();
				request.execute();
			} catch (TimeOutException) {
			}
		}

		public DataStub(IRemoteObject remoteObject) {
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
				DataStub otherStub = (DataStub)otherObject;
				return remoteObject.refersToSame(otherStub.remoteObject);
			} catch (Exception) {
				return false;
			}
		}

		public string generatedVersion() {
			return "6872250729e9bed603769f2c0458a8d5c7d455bc";
		}

		public bool hasSameVersion() {
			return getVersion() == generatedVersion();
		}
	}
}
