/*
 * Routes packets for an iterator object to abstract methods that a subclass implements. Apart from
 * heartbeat and getVersion, reset is the only request-reply call. It reads the first valid request
 * number, the data version and the status, calls reset, and writes back the possibly changed data
 * version and status. Block requests and close arrive through notifyPacket as one-way messages
 * with no reply. deactivate needs the core stored by setLocalObjectId.
 */
using System;
using armi4net;

namespace rapi4net.RAPI
{
	internal abstract class IteratorSkeleton : ISkeletonObject, IIterator
	{
		#region IIterator
		public abstract void reset(int firstValidRequestNr, ref int dataVersion, ref Status status);
		public abstract void requestNextBlock(int requestNr);
		public abstract void requestSearchBlocks(int firstValidRequestNr, int nrBlocks, int[] tuple);
		public abstract void close();

		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			switch (methodId)
			{
				case IteratorIds.Method.ID.requestNextBlock  :	requestNextBlockNotify (pe);        break;
				case IteratorIds.Method.ID.requestSearchBlocks  :	requestSearchBlocksNotify (pe);        break;
				case IteratorIds.Method.ID.close  :	closeNotify (pe);        break;

				default: throw new Exception ("internal error");
			};
		}

		/// <summary>
		/// A TimeOutException is rethrown wrapped in a plain Exception with the message "timeout";
		/// unknown ids throw "internal error".
		/// </summary>
		public void invokePacket (int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			try
			{
				switch (methodId)
				{
					case IteratorIds.Method.ID.heartbeat  :	heartbeatInvoke (pe, pi);        break;
					case IteratorIds.Method.ID.getVersion  :	getVersionInvoke (pe, pi);        break;
					case IteratorIds.Method.ID.reset  :	resetInvoke (pe, pi);        break;

					default: throw new Exception ("internal error");
				};
			}
			catch (TimeOutException toe) { throw new Exception("timeout", toe); }
		}

		void heartbeatInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (IteratorIds.Method.heartbeat.InArg.Names);
			pe.leaveScope ();

			heartbeat ();

			pi.enterScope (IteratorIds.Method.heartbeat.OutArg.Names);
			pi.leaveScope ();
		}

		void getVersionInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope (IteratorIds.Method.getVersion.InArg.Names);
			pe.leaveScope ();

			string returnValue = getVersion();

			pi.enterScope (IteratorIds.Method.getVersion.OutArg.Names);
			pi.insertString (0, returnValue);
			pi.leaveScope ();
		}

		void resetInvoke (IPacketExtractor pe, IPacketInserter pi)
		{
			int firstValidRequestNr = 0;
			int dataVersion = 0;
			Status status = new Status (); // init to make compiler happy

			pe.enterScope (IteratorIds.Method.reset.InArg.Names);
			pe.extractInt (0, ref firstValidRequestNr);
			pe.extractInt (1, ref dataVersion);
			pe.extractRecord (2, ref status);
			pe.leaveScope ();

			// dataVersion is ref, so the reply carries the subclass's value. For example, if it
			// arrives as 3 and the subclass sets it to 4, slot 0 of the reply holds 4, with status
			// in slot 1.
			reset (firstValidRequestNr, ref dataVersion, ref status);

			pi.enterScope (IteratorIds.Method.reset.OutArg.Names);
			pi.insertInt (0, dataVersion);
			pi.insertRecord (1, status);
			pi.leaveScope ();
		}

		/// <summary>
		/// The single int read from slot 0 is passed to requestNextBlock as its requestNr
		/// parameter.
		/// </summary>
		void requestNextBlockNotify (IPacketExtractor pe)
		{
			int nrBlocks = 0;

			pe.enterScope (IteratorIds.Method.requestNextBlock.InArg.Names);
			pe.extractInt (0, ref nrBlocks);
			pe.leaveScope ();

			requestNextBlock (nrBlocks);
		}

		/// <summary>
		/// Three arguments, in order: the first valid request number, the block count, and the
		/// search tuple as an int sequence.
		/// </summary>
		void requestSearchBlocksNotify (IPacketExtractor pe)
		{
			int firstValidRequestNr = 0;
			int nrBlocks = 0;
			int[] tuple = new int[0];

			pe.enterScope (IteratorIds.Method.requestSearchBlocks.InArg.Names);
			pe.extractInt (0, ref firstValidRequestNr);
			pe.extractInt (1, ref nrBlocks);
			pe.extractIntSequence (2, ref tuple);
			pe.leaveScope ();

			requestSearchBlocks (firstValidRequestNr, nrBlocks, tuple);
		}

		/// <summary>
		/// close is one-way; the subclass's close runs and nothing is written back.
		/// </summary>
		void closeNotify (IPacketExtractor pe)
		{
			pe.enterScope (IteratorIds.Method.close.InArg.Names);
			pe.leaveScope ();

			close ();
		}

		#endregion
		#region ISkeletonObject

		private int m_ObjectID = 0;
		private ICore m_Core = null;

		public void deactivate()
		{
			// m_Core starts null, so setLocalObjectId must have run before this call or it throws
			// NullReferenceException.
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
			return "f064cb62215db4cc06d1c31642b0b559f56eb221";
		}

		public string generatedVersion()
		{
			return "f064cb62215db4cc06d1c31642b0b559f56eb221";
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
			// Zero is the starting value, so a nonzero id from setLocalObjectId is needed for this
			// to return true.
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
