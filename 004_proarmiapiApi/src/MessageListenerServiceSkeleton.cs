/*
 * Receives calls for a listener service that takes asynchronous messages. The one-way
 * SendAsyncMessage arrives through notifyPacket, which reads a ticket and a MessageData record and
 * hands them to the abstract SendAsyncMessage. No reply is written because no inserter is
 * involved. invokePacket serves only heartbeat and getVersion. setLocalObjectId records the object
 * id and core, and deactivate uses them.
 */
using System;
using armi4net;
using static proarmiapi.Api.MessageListenerServiceIds;

namespace proarmiapi.Api
{
	public abstract class MessageListenerServiceSkeleton : ISkeletonObject, IMessageListenerService
	{
		/// <summary>
		/// Only id 2 is accepted; any other id throws "internal error". Unlike invokePacket, this
		/// path does not wrap TimeOutException.
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			switch (methodId)
			{
			case 2:
				SendAsyncMessageNotify(pe);
				break;
			default:
				throw new Exception("internal error");
			}
		}

		/// <summary>
		/// Id 2 is not handled here, so a two-way call of SendAsyncMessage ends in "internal
		/// error".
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
		/// The ticket and the MessageData start with placeholder values so they can be passed by
		/// ref. The record at position 1 is read after the ticket at position 0.
		/// </summary>
		private void SendAsyncMessageNotify(IPacketExtractor pe)
		{
			string ticket = "";
			MessageData message = new MessageData();
			pe.enterScope(Method.SendAsyncMessage.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractRecord(1, ref message);
			pe.leaveScope();
			SendAsyncMessage(ticket, message);
		}

		public abstract void SendAsyncMessage(string ticket, MessageData message);

		private int m_ObjectID;

		private ICore m_Core;

		public MessageListenerServiceSkeleton()
		{
			m_ObjectID = 0;
			m_Core = null;
		}

		public void deactivate()
		{
			// Requires a prior setLocalObjectId; m_Core is null otherwise.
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
			return "cf928d7317e2d27eec68d9163c609fa8e53c35d9";
		}

		public string generatedVersion()
		{
			return "cf928d7317e2d27eec68d9163c609fa8e53c35d9";
		}

		/// <summary>
		/// Compares two identical literals, so the result is true.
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

		public void setLocalObjectId(int objId, ICore core)
		{
			m_ObjectID = objId;
			m_Core = core;
		}
	}
}
