/*
 * Turns incoming packets for the data callback into calls on the abstract flushComplete and onData
 * methods, which a subclass implements. notifyPacket handles the one-way messages: each handler
 * opens the argument scope, reads the fields by position, closes the scope, and only then calls
 * the abstract method, so no reply is written. invokePacket answers the two request-reply calls,
 * heartbeat and getVersion, by writing their results through the inserter. deactivate uses the
 * core stored by setLocalObjectId, so setLocalObjectId must be called first.
 */
using System;
using armi4net;


namespace rapi4net.RAPI
{
	internal abstract class DataCallBackSkeleton : ISkeletonObject, IDataCallBack
	{
		#region IDataCallBack
		public abstract void flushComplete(int requestNr, Status status);
		public abstract void onData(int requestNr, int offset, int[] elements, Status status);

		/// <summary>
		/// One-way dispatch: there is no inserter, so nothing the abstract handler does is packed
		/// into a reply, and any id other than the two listed throws "internal error".
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			switch (methodId)
			{
				case DataCallBackIds.Method.ID.flushComplete  :	flushCompleteNotify (pe);        break;
				case DataCallBackIds.Method.ID.onData  :	onDataNotify (pe);        break;

				default: throw new Exception ("internal error");
			};
		}

		public void invokePacket (int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			// A TimeOutException from any handler is rethrown wrapped in a plain Exception with
			// the message "timeout", keeping the original as the inner exception; other exceptions
			// pass through unchanged.
			try
			{
				switch (methodId)
				{
					case DataCallBackIds.Method.ID.heartbeat  :	heartbeatInvoke (pe, pi);        break;
					case DataCallBackIds.Method.ID.getVersion  :	getVersionInvoke (pe, pi);        break;

					default: throw new Exception ("internal error");
				};
			}
			catch (TimeOutException toe) { throw new Exception("timeout", toe); }
		}

		void heartbeatInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (DataCallBackIds.Method.heartbeat.InArg.Names);
			pe.leaveScope ();

			heartbeat ();

			// The out scope is still opened and closed even though heartbeat writes no fields into
			// it.
			pi.enterScope (DataCallBackIds.Method.heartbeat.OutArg.Names);
			pi.leaveScope ();
		}

		void getVersionInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (DataCallBackIds.Method.getVersion.InArg.Names);
			pe.leaveScope ();

			string returnValue = getVersion();

			pi.enterScope (DataCallBackIds.Method.getVersion.OutArg.Names);
			pi.insertString (0, returnValue);
			pi.leaveScope ();
		}

		void flushCompleteNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			Status status = new Status (); 

			pe.enterScope (DataCallBackIds.Method.flushComplete.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractRecord (1, ref status);
			pe.leaveScope ();

			flushComplete (requestNr, status);
		}

		void onDataNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int offset = 0;
			// The empty array is only a starting value; extractIntSequence replaces it through ref
			// with the received sequence before onData sees it.
			int[] elements = new int[0];
			Status status = new Status (); 

			pe.enterScope (DataCallBackIds.Method.onData.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractInt (1, ref offset);
			pe.extractIntSequence (2, ref elements);
			pe.extractRecord (3, ref status);
			pe.leaveScope ();

			onData (requestNr, offset, elements, status);
		}

		#endregion
		#region ISkeletonObject

		private int m_ObjectID = 0;
		private ICore m_Core = null;

		public void deactivate()
		{
			// m_Core starts null, so this throws NullReferenceException if setLocalObjectId has
			// not been called.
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
			return "e495be9edd7bcd89023cc49dcc2c659b1a9426be";
		}

		public string generatedVersion()
		{
			return "e495be9edd7bcd89023cc49dcc2c659b1a9426be";
		}

		public bool hasSameVersion()
		{
			return getVersion() == generatedVersion();
		}

		public bool refersToSameObject(IObject skeletonObject)
		{
			return this == skeletonObject;
		}

		public bool hasValidObjectID()
		{
			// Zero is the field's starting value, so the object counts as registered only after
			// setLocalObjectId passes a nonzero id.
			return m_ObjectID != 0;
		}

		public void setLocalObjectId(int objId, ICore core)
		{
			m_ObjectID = objId;
			m_Core = core;
		}

		#endregion
	}
}
