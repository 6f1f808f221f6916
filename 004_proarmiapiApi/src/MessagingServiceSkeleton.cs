/*
 * Receives remote calls for a messaging service and routes each one to an abstract method
 * implemented by a subclass. invokePacket maps ids 0 to 5 to private helpers. Each helper extracts
 * its arguments by position inside the input scope, calls the method, and inserts the result
 * inside the output scope. CreateConnection differs from the rest: it receives an
 * IMessageListenerService object reference and returns a ConnectionInfo record. The other
 * connection methods take string ids and return an int. setLocalObjectId stores the object id and
 * core that deactivate uses.
 */
using System;
using armi4net;
using static proarmiapi.Api.MessagingServiceIds;

namespace proarmiapi.Api
{
	public abstract class MessagingServiceSkeleton : ISkeletonObject, IMessagingService
	{
		/// <summary>
		/// None of this service's methods is one-way, so every notification id is rejected.
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			throw new Exception("internal error");
		}

		/// <summary>
		/// Any id outside 0 to 5 throws "internal error". A TimeOutException is rethrown wrapped as
		/// "timeout", and other exceptions pass through unchanged.
		/// </summary>
		public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			try
			{
				switch (methodId)
				{
				case 0:
					heartbeatInvoke(pe, pi);
					break;
				case 1:
					getVersionInvoke(pe, pi);
					break;
				case 2:
					TerminateConnectionInvoke(pe, pi);
					break;
				case 3:
					CreateConnectionInvoke(pe, pi);
					break;
				case 4:
					AddQueueToConnectionInvoke(pe, pi);
					break;
				case 5:
					RemoveQueueFromConnectionInvoke(pe, pi);
					break;
				default:
					throw new Exception("internal error");
				}
			}
			catch (TimeOutException ex)
			{
				throw new Exception("timeout", ex);
			}
		}

		private void heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.heartbeat.InArg.Names);
			pe.leaveScope();
			heartbeat();
			pi.enterScope(Method.heartbeat.OutArg.Names);
			pi.leaveScope();
		}

		private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.getVersion.InArg.Names);
			pe.leaveScope();
			string version = getVersion();
			pi.enterScope(Method.getVersion.OutArg.Names);
			pi.insertString(0, version);
			pi.leaveScope();
		}

		/// <summary>
		/// Reads the ticket at position 0 and the connection id at position 1, then writes the int
		/// result at position 0.
		/// </summary>
		private void TerminateConnectionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			string connectionId = "";
			pe.enterScope(Method.TerminateConnection.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractString(1, ref connectionId);
			pe.leaveScope();
			int result = TerminateConnection(ticket, connectionId);
			pi.enterScope(Method.TerminateConnection.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// The listener starts as null and is filled by extractObject with a reference typed as
		/// IMessageListenerService. The subclass receives that reference and can use it for later
		/// calls. The ConnectionInfo result is written as a record.
		/// </summary>
		private void CreateConnectionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			IMessageListenerService listener = null;
			pe.enterScope(Method.CreateConnection.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractObject<IMessageListenerService>(1, ref listener);
			pe.leaveScope();
			ConnectionInfo result = CreateConnection(ticket, listener);
			pi.enterScope(Method.CreateConnection.OutArg.Names);
			pi.insertRecord(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Argument order on the wire is ticket, queueId, connectionId, matching the parameter
		/// order of AddQueueToConnection; swapping the positions would pass the ids into the wrong
		/// parameters.
		/// </summary>
		private void AddQueueToConnectionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			string queueId = "";
			string connectionId = "";
			pe.enterScope(Method.AddQueueToConnection.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractString(1, ref queueId);
			pe.extractString(2, ref connectionId);
			pe.leaveScope();
			int result = AddQueueToConnection(ticket, queueId, connectionId);
			pi.enterScope(Method.AddQueueToConnection.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Uses the same three-string layout as AddQueueToConnectionInvoke: ticket at 0, queueId at
		/// 1, connectionId at 2.
		/// </summary>
		private void RemoveQueueFromConnectionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			string queueId = "";
			string connectionId = "";
			pe.enterScope(Method.RemoveQueueFromConnection.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractString(1, ref queueId);
			pe.extractString(2, ref connectionId);
			pe.leaveScope();
			int result = RemoveQueueFromConnection(ticket, queueId, connectionId);
			pi.enterScope(Method.RemoveQueueFromConnection.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		public abstract int TerminateConnection(string ticket, string connectionId);

		public abstract ConnectionInfo CreateConnection(string ticket, IMessageListenerService listener);

		public abstract int AddQueueToConnection(string ticket, string queueId, string connectionId);

		public abstract int RemoveQueueFromConnection(string ticket, string queueId, string connectionId);

		/// <summary>
		/// Stays 0 until setLocalObjectId runs; hasValidObjectID treats 0 as having no id.
		/// </summary>
		private int m_ObjectID;

		private ICore m_Core;

		public MessagingServiceSkeleton()
		{
			m_ObjectID = 0;
			m_Core = null;
		}

		/// <summary>
		/// Depends on setLocalObjectId having stored a core, since m_Core starts as null.
		/// </summary>
		public void deactivate()
		{
			m_Core.deactivate(this);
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
			return "53ff9ef3aa2bfe0aa1e4d5ec6a6453301a6dcf11";
		}

		public string generatedVersion()
		{
			return "53ff9ef3aa2bfe0aa1e4d5ec6a6453301a6dcf11";
		}

		/// <summary>
		/// Both version methods return the same literal here, so this returns true.
		/// </summary>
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
			return m_ObjectID != 0;
		}

		/// <summary>
		/// Assigns the id and the core together, which both deactivate and hasValidObjectID rely
		/// on.
		/// </summary>
		public void setLocalObjectId(int objId, ICore core)
		{
			m_ObjectID = objId;
			m_Core = core;
		}
	}
}
