/*
 * Receives remote calls for a session-management service and routes each one to an abstract method
 * implemented by a subclass. invokePacket maps ids 0 to 8 to private helpers. Each helper extracts
 * its arguments by position inside the input scope, calls the method, and inserts the one result
 * inside the output scope. Most methods take a ticket string at position 0, followed by Session,
 * Project or RequestInfo records, strings or ints. Results are an int, a record, or a record
 * sequence. setLocalObjectId sets the object id and core, and deactivate needs them.
 */
using System;
using System.Collections.Generic;
using armi4net;
using static proarmiapi.Api.SessionManagerServiceIds;

namespace proarmiapi.Api
{
	public abstract class SessionManagerServiceSkeleton : ISkeletonObject, ISessionManagerService
	{
		/// <summary>
		/// No method of this service is one-way, so every notification id throws "internal error".
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			throw new Exception("internal error");
		}

		/// <summary>
		/// Ids 0 to 8 are dispatched and any other id throws "internal error". A TimeOutException
		/// is rethrown as an Exception with the message "timeout"; other exceptions propagate
		/// unchanged.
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
					NewSessionInvoke(pe, pi);
					break;
				case 3:
					StartSessionInvoke(pe, pi);
					break;
				case 4:
					InterruptSessionInvoke(pe, pi);
					break;
				case 5:
					SetRequestInfoInvoke(pe, pi);
					break;
				case 6:
					RetrieveSessionInfoInvoke(pe, pi);
					break;
				case 7:
					RetrieveSessionsInvoke(pe, pi);
					break;
				case 8:
					ClearSessionDatabaseInvoke(pe, pi);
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
		/// The Project starts as a fresh instance because ref arguments need an assigned value. The
		/// Session returned by NewSession is written back as a record.
		/// </summary>
		private void NewSessionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			Project project = new Project();
			pe.enterScope(Method.NewSession.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractRecord(1, ref project);
			pe.leaveScope();
			Session result = NewSession(ticket, project);
			pi.enterScope(Method.NewSession.OutArg.Names);
			pi.insertRecord(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Five arguments are read in this fixed order: ticket, session record, licenseName,
		/// priorityAdjustment, scheduledAt. For example, a packet holding a ticket, a session, a
		/// license name, 2 and 0 calls StartSession with priorityAdjustment 2 and scheduledAt 0.
		/// The two int locals default to 0 only for ref assignment.
		/// </summary>
		private void StartSessionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			Session session = new Session();
			string licenseName = "";
			int priorityAdjustment = 0;
			int scheduledAt = 0;
			pe.enterScope(Method.StartSession.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractRecord(1, ref session);
			pe.extractString(2, ref licenseName);
			pe.extractInt(3, ref priorityAdjustment);
			pe.extractInt(4, ref scheduledAt);
			pe.leaveScope();
			int result = StartSession(ticket, session, licenseName, priorityAdjustment, scheduledAt);
			pi.enterScope(Method.StartSession.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Reads the ticket and a Session record, then returns InterruptSession's int at output
		/// position 0.
		/// </summary>
		private void InterruptSessionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			Session session = new Session();
			pe.enterScope(Method.InterruptSession.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractRecord(1, ref session);
			pe.leaveScope();
			int result = InterruptSession(ticket, session);
			pi.enterScope(Method.InterruptSession.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Two records follow the ticket: the Session at position 1 and the RequestInfo at position
		/// 2. Each starts as a new instance so it can be filled by ref.
		/// </summary>
		private void SetRequestInfoInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			Session session = new Session();
			RequestInfo requestInfo = new RequestInfo();
			pe.enterScope(Method.SetRequestInfo.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractRecord(1, ref session);
			pe.extractRecord(2, ref requestInfo);
			pe.leaveScope();
			int result = SetRequestInfo(ticket, session, requestInfo);
			pi.enterScope(Method.SetRequestInfo.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// The session is identified here by a sessionId string rather than a Session record. The
		/// SessionInfo result is written as a record.
		/// </summary>
		private void RetrieveSessionInfoInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			string sessionId = "";
			pe.enterScope(Method.RetrieveSessionInfo.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractString(1, ref sessionId);
			pe.leaveScope();
			SessionInfo result = RetrieveSessionInfo(ticket, sessionId);
			pi.enterScope(Method.RetrieveSessionInfo.OutArg.Names);
			pi.insertRecord(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Only the ticket is read. The whole IList from RetrieveSessions is written as a record
		/// sequence at position 0.
		/// </summary>
		private void RetrieveSessionsInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			pe.enterScope(Method.RetrieveSessions.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.leaveScope();
			IList<SessionInfo> result = RetrieveSessions(ticket);
			pi.enterScope(Method.RetrieveSessions.OutArg.Names);
			pi.insertRecordSequence(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// The id array starts empty so it can be passed by ref, and extractStringSequence then
		/// fills it from position 1.
		/// </summary>
		private void ClearSessionDatabaseInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string ticket = "";
			string[] id = new string[0];
			pe.enterScope(Method.ClearSessionDatabase.InArg.Names);
			pe.extractString(0, ref ticket);
			pe.extractStringSequence(1, ref id);
			pe.leaveScope();
			int result = ClearSessionDatabase(ticket, id);
			pi.enterScope(Method.ClearSessionDatabase.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		public abstract Session NewSession(string ticket, Project project);

		public abstract int StartSession(string ticket, Session session, string licenseName, int priorityAdjustment, int scheduledAt);

		public abstract int InterruptSession(string ticket, Session session);

		public abstract int SetRequestInfo(string ticket, Session session, RequestInfo requestInfo);

		public abstract SessionInfo RetrieveSessionInfo(string ticket, string sessionId);

		public abstract IList<SessionInfo> RetrieveSessions(string ticket);

		public abstract int ClearSessionDatabase(string ticket, string[] id);

		/// <summary>
		/// Stays 0 until setLocalObjectId assigns an id; hasValidObjectID treats 0 as having no id.
		/// </summary>
		private int m_ObjectID;

		private ICore m_Core;

		public SessionManagerServiceSkeleton()
		{
			m_ObjectID = 0;
			m_Core = null;
		}

		/// <summary>
		/// m_Core is null until setLocalObjectId runs, so calling this first throws
		/// NullReferenceException.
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
			return "7b6eb118e165e3c9fc1c9dc14ca64e00884ac7d2";
		}

		public string generatedVersion()
		{
			return "7b6eb118e165e3c9fc1c9dc14ca64e00884ac7d2";
		}

		/// <summary>
		/// getVersion and generatedVersion return the same literal here, so this is true.
		/// </summary>
		public bool hasSameVersion()
		{
			return getVersion() == generatedVersion();
		}

		/// <summary>
		/// The comparison is by reference identity, so only this same instance matches.
		/// </summary>
		public bool refersToSameObject(IObject skeletonObject)
		{
			return this == skeletonObject;
		}

		public bool hasValidObjectID()
		{
			return m_ObjectID != 0;
		}

		/// <summary>
		/// Stores the id and the core in one call, so the two are set together.
		/// </summary>
		public void setLocalObjectId(int objId, ICore core)
		{
			m_ObjectID = objId;
			m_Core = core;
		}
	}
}
