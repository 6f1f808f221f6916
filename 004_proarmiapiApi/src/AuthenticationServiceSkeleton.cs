/*
 * Receives remote calls for an authentication service and routes each one to a method.
 * invokePacket picks a private helper by numeric method id. The helper reads the arguments from
 * the extractor inside the method's input scope, calls the method, and writes the result inside
 * its output scope. Login is abstract and must be supplied by a subclass; heartbeat and getVersion
 * are answered here. setLocalObjectId sets the object id and the core together, and deactivate
 * needs that call to have happened first.
 */
using System;
using armi4net;
using static proarmiapi.Api.AuthenticationServiceIds;

namespace proarmiapi.Api
{
	public abstract class AuthenticationServiceSkeleton : ISkeletonObject, IAuthenticationService
	{
		/// <summary>
		/// This service has no one-way methods, so every notification id is rejected with "internal
		/// error".
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			throw new Exception("internal error");
		}

		/// <summary>
		/// Accepts ids 0 to 2 and throws "internal error" for any other id. A TimeOutException
		/// raised during dispatch is rethrown wrapped in an Exception with the message "timeout";
		/// other exceptions pass through unchanged.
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
					LoginInvoke(pe, pi);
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
		/// The locals start as empty strings because ref arguments must be definitely assigned.
		/// Positions 0 to 3 are read in the order Login takes its parameters.
		/// </summary>
		private void LoginInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			string dnsName = "";
			string environment = "";
			string username = "";
			string password = "";
			pe.enterScope(Method.Login.InArg.Names);
			pe.extractString(0, ref dnsName);
			pe.extractString(1, ref environment);
			pe.extractString(2, ref username);
			pe.extractString(3, ref password);
			pe.leaveScope();
			string result = Login(dnsName, environment, username, password);
			pi.enterScope(Method.Login.OutArg.Names);
			pi.insertString(0, result);
			pi.leaveScope();
		}

		public abstract string Login(string dnsName, string environment, string username, string password);

		private int m_ObjectID;

		private ICore m_Core;

		public AuthenticationServiceSkeleton()
		{
			m_ObjectID = 0;
			m_Core = null;
		}

		/// <summary>
		/// m_Core is null until setLocalObjectId runs, so calling this earlier throws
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
			return "921d6aa2fa7667dd78bacc45f672e9b60783e8cb";
		}

		public string generatedVersion()
		{
			return "921d6aa2fa7667dd78bacc45f672e9b60783e8cb";
		}

		/// <summary>
		/// Both methods return the same literal here, so this returns true.
		/// </summary>
		public bool hasSameVersion()
		{
			return getVersion() == generatedVersion();
		}

		public bool refersToSameObject(IObject skeletonObject)
		{
			return this == skeletonObject;
		}

		/// <summary>
		/// An id of 0 is the constructor's default and means setLocalObjectId has not yet given
		/// this object an id.
		/// </summary>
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
