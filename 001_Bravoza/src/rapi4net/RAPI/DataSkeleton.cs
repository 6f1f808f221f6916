/*
 * Unpacks calls on the data interface and routes each one to the matching abstract method, which a
 * subclass implements. invokePacket covers the request-reply calls: initialisation, iterators,
 * cardinality, range, find, scalar updates and data views. Each of these follows the same order:
 * read the in-arguments inside an enterScope/leaveScope pair, call the method, then write the ref
 * and return values inside the out scope. notifyPacket covers the one-way messages (getSetData,
 * the flush family and close), and these write no reply. Callbacks arrive through extractObject,
 * and returned iterators or views leave through insertObject.
 */
using System;
using armi4net;


namespace rapi4net.RAPI
{
	internal abstract class DataSkeleton : ISkeletonObject, IData
	{
		#region IData
		public abstract DataInfo initData(IDataCallBack idCallBack, ref Status status);
		public abstract SetDataInfo initSetData(IDataCallBack idCallBack, ref Status status);
		public abstract void initScalar(ref Valuerecord defvalue, ref Valuerecord val, ref bool readOnly, ref Status status);
		public abstract IIterator openIterator(IIteratorCallBack iteratorCallBack, ref int blocksize, ref int dataversion, ref Status status);
		public abstract IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack, Filter filter, ref int blocksize, ref int dataversion, ref Status status);
		public abstract int getCardinality(ref Status status);
		public abstract void empty(ref Status status);
		public abstract void getSetData(int requestNr);
		public abstract string getRange(ref Status status);
		public abstract bool find(int[] tuple, ref Valuerecord val, ref Status status);
		public abstract void setScalarValue(Valuerecord val, ref Status status);
		public abstract void flushDoubles(int requestNr, int[] tuples, double[] values);
		public abstract void flushInts(int requestNr, int[] tuples, int[] values);
		public abstract void flushBools(int requestNr, int[] tuples, bool[] values);
		public abstract void flushStrings(int requestNr, int[] tuples, string[] values);
		public abstract void flushInserts(int requestNr, int[] elements, bool clearFirst);
		public abstract void flushDeletes(int requestNr, int[] elements);
		public abstract IData openDataView(Filter filter, IDataCallBack idCallBack, ref Status status);
		public abstract void close();

		/// <summary>
		/// One-way messages: eight ids are handled here and any other id throws "internal error".
		/// No inserter is available, so these handlers produce no reply packet.
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			switch (methodId)
			{
				case DataIds.Method.ID.getSetData  :	getSetDataNotify (pe);        break;
				case DataIds.Method.ID.flushDoubles  :	flushDoublesNotify (pe);        break;
				case DataIds.Method.ID.flushInts  :	flushIntsNotify (pe);        break;
				case DataIds.Method.ID.flushBools  :	flushBoolsNotify (pe);        break;
				case DataIds.Method.ID.flushStrings  :	flushStringsNotify (pe);        break;
				case DataIds.Method.ID.flushInserts  :	flushInsertsNotify (pe);        break;
				case DataIds.Method.ID.flushDeletes  :	flushDeletesNotify (pe);        break;
				case DataIds.Method.ID.close  :	closeNotify (pe);        break;

				default: throw new Exception ("internal error");
			};
		}

		public void invokePacket (int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			// A TimeOutException raised while handling any call is rethrown wrapped in a plain
			// Exception with the message "timeout", keeping the original as the inner exception.
			try
			{
				// getSetData, the flush calls and close are not listed here, so invoking them with
				// these ids falls to the default and throws.
				switch (methodId)
				{
					case DataIds.Method.ID.heartbeat  :	heartbeatInvoke (pe, pi);        break;
					case DataIds.Method.ID.getVersion  :	getVersionInvoke (pe, pi);        break;
					case DataIds.Method.ID.initData  :	initDataInvoke (pe, pi);        break;
					case DataIds.Method.ID.initSetData  :	initSetDataInvoke (pe, pi);        break;
					case DataIds.Method.ID.initScalar  :	initScalarInvoke (pe, pi);        break;
					case DataIds.Method.ID.openIterator  :	openIteratorInvoke (pe, pi);        break;
					case DataIds.Method.ID.openFilteredIterator  :	openFilteredIteratorInvoke (pe, pi);        break;
					case DataIds.Method.ID.getCardinality  :	getCardinalityInvoke (pe, pi);        break;
					case DataIds.Method.ID.empty  :	emptyInvoke (pe, pi);        break;
					case DataIds.Method.ID.getRange  :	getRangeInvoke (pe, pi);        break;
					case DataIds.Method.ID.find  :	findInvoke (pe, pi);        break;
					case DataIds.Method.ID.setScalarValue  :	setScalarValueInvoke (pe, pi);        break;
					case DataIds.Method.ID.openDataView  :	openDataViewInvoke (pe, pi);        break;

					default: throw new Exception ("internal error");
				};
			}
			catch (TimeOutException toe) { throw new Exception("timeout", toe); }
		}

		void heartbeatInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (DataIds.Method.heartbeat.InArg.Names);
			pe.leaveScope ();

			heartbeat ();

			pi.enterScope (DataIds.Method.heartbeat.OutArg.Names);
			pi.leaveScope ();
		}

		void getVersionInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (DataIds.Method.getVersion.InArg.Names);
			pe.leaveScope ();

			string returnValue = getVersion();

			pi.enterScope (DataIds.Method.getVersion.OutArg.Names);
			pi.insertString (0, returnValue);
			pi.leaveScope ();
		}

		void initDataInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			IDataCallBack cb = null;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.initData.InArg.Names);
			// The callback is read with extractObject, so the subclass receives it as an
			// IDataCallBack object it can call later.
			pe.extractObject<IDataCallBack> (0, ref cb);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			// status goes in by ref, so whatever the subclass writes into it is sent back in slot
			// 0, ahead of the DataInfo in slot 1.
			DataInfo returnValue = initData (cb, ref status);

			pi.enterScope (DataIds.Method.initData.OutArg.Names);
			pi.insertRecord (0, status);
			pi.insertRecord (1, returnValue);
			pi.leaveScope ();
		}

		void initSetDataInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			IDataCallBack cb = null;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.initSetData.InArg.Names);
			pe.extractObject<IDataCallBack> (0, ref cb);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			// Same shape as initData, except that a SetDataInfo record is returned in slot 1.
			SetDataInfo returnValue = initSetData (cb, ref status);

			pi.enterScope (DataIds.Method.initSetData.OutArg.Names);
			pi.insertRecord (0, status);
			pi.insertRecord (1, returnValue);
			pi.leaveScope ();
		}

		void initScalarInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			Valuerecord defvalue = new Value (); // the client sends the tagged form
			Valuerecord val = new Value (); // the client sends the tagged form
			bool readOnly = false;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.initScalar.InArg.Names);
			pe.extractRecord (0, ref defvalue);
			pe.extractRecord (1, ref val);
			pe.extractBool (2, ref readOnly);
			pe.extractRecord (3, ref status);
			pe.leaveScope ();

			// All four arguments are ref, so each one is written back to the same slot, 0 to 3, it
			// was read from. This lets the subclass change the default, the value, the read-only
			// flag and the status in one round trip.
			initScalar (ref defvalue, ref val, ref readOnly, ref status);

			pi.enterScope (DataIds.Method.initScalar.OutArg.Names);
			pi.insertRecord (0, defvalue);
			pi.insertRecord (1, val);
			pi.insertBool (2, readOnly);
			pi.insertRecord (3, status);
			pi.leaveScope ();
		}

		void openIteratorInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			IIteratorCallBack iteratorCallBack = null;
			int blocksize = 0;
			int dataversion = 0;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.openIterator.InArg.Names);
			pe.extractObject<IIteratorCallBack> (0, ref iteratorCallBack);
			pe.extractInt (0, ref blocksize);
			pe.extractInt (1, ref dataversion);
			pe.extractRecord (2, ref status);
			pe.leaveScope ();

			// blocksize and dataversion are ref, so the subclass may adjust them. For example, if
			// a requested block size of 1000 is lowered to 500, the reply carries 500 in slot 0.
			IIterator returnValue = openIterator (iteratorCallBack, ref blocksize, ref dataversion, ref status);

			pi.enterScope (DataIds.Method.openIterator.OutArg.Names);
			pi.insertInt (0, blocksize);
			pi.insertInt (1, dataversion);
			pi.insertRecord (2, status);
			// The returned iterator goes out as an object reference in slot 3, after the two ints
			// and the status.
			pi.insertObject<IIterator> (3, returnValue);
			pi.leaveScope ();
		}

		void openFilteredIteratorInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			IIteratorCallBack iteratorCallBack = null;
			Filter filter = new Filter (); // init to make compiler happy
			int blocksize = 0;
			int dataversion = 0;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.openFilteredIterator.InArg.Names);
			pe.extractObject<IIteratorCallBack> (0, ref iteratorCallBack);
			// The filter is read as a record from slot 1; apart from that, argument handling
			// matches openIterator.
			pe.extractRecord (1, ref filter);
			pe.extractInt (0, ref blocksize);
			pe.extractInt (1, ref dataversion);
			pe.extractRecord (2, ref status);
			pe.leaveScope ();

			IIterator returnValue = openFilteredIterator (iteratorCallBack, filter, ref blocksize, ref dataversion, ref status);

			pi.enterScope (DataIds.Method.openFilteredIterator.OutArg.Names);
			pi.insertInt (0, blocksize);
			pi.insertInt (1, dataversion);
			pi.insertRecord (2, status);
			pi.insertObject<IIterator> (3, returnValue);
			pi.leaveScope ();
		}

		void getCardinalityInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.getCardinality.InArg.Names);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			// The reply writes status first (slot 0), then the count (slot 1).
			int returnValue = getCardinality(ref status);

			pi.enterScope (DataIds.Method.getCardinality.OutArg.Names);
			pi.insertRecord (0, status);
			pi.insertInt (1, returnValue);
			pi.leaveScope ();
		}

		void emptyInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.empty.InArg.Names);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			// Only status comes back; empty has no other result in the reply.
			empty(ref status);

			pi.enterScope (DataIds.Method.empty.OutArg.Names);
			pi.insertRecord (0, status);
			pi.leaveScope ();
		}

		/// <summary>
		/// One-way request: requestNr is the only argument, and no reply is written from here.
		/// </summary>
		void getSetDataNotify (IPacketExtractor pe)
		{
			int requestNr = 0;

			pe.enterScope (DataIds.Method.getSetData.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.leaveScope ();

			getSetData (requestNr);
		}

		void getRangeInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.getRange.InArg.Names);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			string returnValue = getRange(ref status);

			pi.enterScope (DataIds.Method.getRange.OutArg.Names);
			pi.insertRecord (0, status);
			pi.insertString (1, returnValue);
			pi.leaveScope ();
		}

		void findInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			// The empty array is a starting value that extractIntSequence replaces through ref
			// with the received tuple.
			int[] tuple = new int[0];
			Valuerecord val = new Value (); // the client sends the tagged form
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.find.InArg.Names);
			pe.extractIntSequence (0, ref tuple);
			pe.extractRecord (0, ref val);
			pe.extractRecord (1, ref status);
			pe.leaveScope ();

			// val is ref, so the reply carries whatever value the subclass put there, together
			// with the bool result in slot 2.
			bool returnValue = find(tuple, ref val, ref status);

			pi.enterScope (DataIds.Method.find.OutArg.Names);
			pi.insertRecord (0, val);
			pi.insertRecord (1, status);
			pi.insertBool (2, returnValue);
			pi.leaveScope ();
		}

		void setScalarValueInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			Valuerecord val = new Value (); // the client sends the tagged form
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.setScalarValue.InArg.Names);
			pe.extractRecord (0, ref val);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			// val is passed by value, so any change the subclass makes to it is not returned; only
			// status is sent back.
			setScalarValue(val, ref status);

			pi.enterScope (DataIds.Method.setScalarValue.OutArg.Names);
			pi.insertRecord (0, status);
			pi.leaveScope ();
		}

		/// <summary>
		/// The four typed flush messages share one layout: request number in slot 0, tuple ints in
		/// slot 1, and a value sequence of the matching element type in slot 2. Both arrays are
		/// handed on exactly as read.
		/// </summary>
		void flushDoublesNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int[] tuples = new int[0];
			double[] values = new double[0];

			pe.enterScope (DataIds.Method.flushDoubles.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractIntSequence (1, ref tuples);
			pe.extractDoubleSequence (2, ref values);
			pe.leaveScope ();

			flushDoubles (requestNr, tuples, values);
		}

		void flushIntsNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int[] tuples = new int[0];
			int[] values = new int[0];

			pe.enterScope (DataIds.Method.flushInts.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractIntSequence (1, ref tuples);
			pe.extractIntSequence (2, ref values);
			pe.leaveScope ();

			flushInts (requestNr, tuples, values);
		}

		void flushBoolsNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int[] tuples = new int[0];
			bool[] values = new bool[0];

			pe.enterScope (DataIds.Method.flushBools.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractIntSequence (1, ref tuples);
			pe.extractBoolSequence (2, ref values);
			pe.leaveScope ();

			flushBools (requestNr, tuples, values);
		}

		void flushStringsNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int[] tuples = new int[0];
			string[] values = new string[0];

			pe.enterScope (DataIds.Method.flushStrings.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractIntSequence (1, ref tuples);
			pe.extractStringSequence (2, ref values);
			pe.leaveScope ();

			flushStrings (requestNr, tuples, values);
		}

		/// <summary>
		/// The clearFirst flag is read after the elements, from slot 2, and passed unchanged to
		/// flushInserts.
		/// </summary>
		void flushInsertsNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int[] elements = new int[0];
			bool clearFirst = false;

			pe.enterScope (DataIds.Method.flushInserts.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractIntSequence (1, ref elements);
			pe.extractBool (2, ref clearFirst);
			pe.leaveScope ();

			flushInserts (requestNr, elements, clearFirst);
		}

		/// <summary>
		/// Same layout as flushInserts without the flag: just the request number and the element
		/// list.
		/// </summary>
		void flushDeletesNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int[] elements = new int[0];

			pe.enterScope (DataIds.Method.flushDeletes.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractIntSequence (1, ref elements);
			pe.leaveScope ();

			flushDeletes (requestNr, elements);
		}

		void openDataViewInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			Filter filter = new Filter (); // init to make compiler happy
			IDataCallBack idCallBack = null;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (DataIds.Method.openDataView.InArg.Names);
			pe.extractRecord (0, ref filter);
			pe.extractObject<IDataCallBack> (1, ref idCallBack);
			pe.extractRecord (0, ref status);
			pe.leaveScope ();

			// The new view goes out as an object reference in slot 1, after status in slot 0.
			IData returnValue = openDataView (filter, idCallBack, ref status);

			pi.enterScope (DataIds.Method.openDataView.OutArg.Names);
			pi.insertRecord (0, status);
			pi.insertObject<IData> (1, returnValue);
			pi.leaveScope ();
		}

		/// <summary>
		/// The subclass's close runs without any reply packet, so the sender gets no confirmation
		/// through this path.
		/// </summary>
		void closeNotify (IPacketExtractor pe)
		{
			pe.enterScope (DataIds.Method.close.InArg.Names);
			pe.leaveScope ();

			close ();
		}

		#endregion
		#region ISkeletonObject

		private int m_ObjectID = 0;
		private ICore m_Core = null;

		public void deactivate()
		{
			// m_Core starts null, so this throws NullReferenceException until setLocalObjectId has
			// stored a core.
			m_Core.deactivate (this);
		}

		public ICore getCore()
		{
			return m_Core;
		}

		public int getLocalObjectId()
		{
			return m_ObjectID;
		}

		public void heartbeat()
		{
		}

		public string getVersion()
		{
			return "6872250729e9bed603769f2c0458a8d5c7d455bc";
		}

		public string generatedVersion()
		{
			return "6872250729e9bed603769f2c0458a8d5c7d455bc";
		}

		public bool hasSameVersion()
		{
			// getVersion and generatedVersion return the same literal, so as written this
			// comparison yields true.
			return getVersion() == generatedVersion();
		}

		public bool refersToSameObject(IObject skeletonObject)
		{
			// Reference identity: true only when the argument is this exact instance.
			return this == skeletonObject;
		}

		public bool hasValidObjectID()
		{
			// Zero is the starting value, so only a nonzero id from setLocalObjectId makes this
			// true.
			return m_ObjectID != 0;
		}

		public void setLocalObjectId(int objId, ICore core)
		{
			// The id and core are stored together; getCore and deactivate both depend on the core
			// set here.
			m_ObjectID = objId;
			m_Core = core;
		}

		#endregion
	}
}
