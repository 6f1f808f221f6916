/*
 * Turns incoming packets for the procedure callback into calls on onProcedureFinished and
 * onProcedureCancelled. Both are delivered one-way through notifyPacket, with no reply.
 * invokePacket answers only heartbeat and getVersion. Each handler reads its arguments inside an
 * enterScope/leaveScope pair before calling the abstract method. setLocalObjectId stores the id
 * and core that deactivate and getCore use later.
 */
using System;
using armi4net;


namespace rapi4net.RAPI
{
	internal abstract class ProcedureCallBackSkeleton : ISkeletonObject, IProcedureCallBack
	{
		#region IProcedureCallBack
		public abstract void onProcedureFinished(int requestNr, int result, Status status);
		public abstract void onProcedureCancelled(int requestNr);

		/// <summary>
		/// Unknown ids throw "internal error", and unlike invokePacket this path does not wrap
		/// TimeOutException.
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			switch (methodId)
			{
				case ProcedureCallBackIds.Method.ID.onProcedureFinished  :	onProcedureFinishedNotify (pe);        break;
				case ProcedureCallBackIds.Method.ID.onProcedureCancelled  :	onProcedureCancelledNotify (pe);        break;

				default: throw new Exception ("internal error");
			};
		}

		public void invokePacket (int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			try
			{
				switch (methodId)
				{
					case ProcedureCallBackIds.Method.ID.heartbeat  :	heartbeatInvoke (pe, pi);        break;
					case ProcedureCallBackIds.Method.ID.getVersion  :	getVersionInvoke (pe, pi);        break;

					default: throw new Exception ("internal error");
				};
			}
			catch (TimeOutException toe) { throw new Exception("timeout", toe); }
		}

		void heartbeatInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (ProcedureCallBackIds.Method.heartbeat.InArg.Names);
			pe.leaveScope ();

			heartbeat ();

			pi.enterScope (ProcedureCallBackIds.Method.heartbeat.OutArg.Names);
			pi.leaveScope ();
		}

		void getVersionInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (ProcedureCallBackIds.Method.getVersion.InArg.Names);
			pe.leaveScope ();

			string returnValue = getVersion();

			pi.enterScope (ProcedureCallBackIds.Method.getVersion.OutArg.Names);
			pi.insertString (0, returnValue);
			pi.leaveScope ();
		}

		/// <summary>
		/// Reads the request number, the integer result and the status from slots 0 to 2, and
		/// passes them straight to the subclass.
		/// </summary>
		void onProcedureFinishedNotify (IPacketExtractor pe)
		{
			int requestNr = 0;
			int result = 0;
			Status status = new Status (); 

			pe.enterScope (ProcedureCallBackIds.Method.onProcedureFinished.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.extractInt (1, ref result);
			pe.extractRecord (2, ref status);
			pe.leaveScope ();

			onProcedureFinished (requestNr, result, status);
		}

		/// <summary>
		/// A cancellation carries only the request number.
		/// </summary>
		void onProcedureCancelledNotify (IPacketExtractor pe)
		{
			int requestNr = 0;

			pe.enterScope (ProcedureCallBackIds.Method.onProcedureCancelled.InArg.Names);
			pe.extractInt (0, ref requestNr);
			pe.leaveScope ();

			onProcedureCancelled (requestNr);
		}

		#endregion
		#region ISkeletonObject

		private int m_ObjectID = 0;
		private ICore m_Core = null;

		public void deactivate()
		{
			// m_Core starts null, so this throws NullReferenceException unless setLocalObjectId
			// ran first.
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
			return "43976182e559804098fac6c9b5456e7c26b9ad5e";
		}

		public string generatedVersion()
		{
			return "43976182e559804098fac6c9b5456e7c26b9ad5e";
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
			// Zero is the starting value, so the object counts as registered only once a nonzero
			// id has been stored.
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
