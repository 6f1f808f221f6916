/*
 * Declares the remote contract for creating, starting, interrupting and listing sessions, with
 * name and ID tables for each method and argument. NewSession turns a ticket and a Project into a
 * Session. That Session is then the argument of StartSession, InterruptSession and SetRequestInfo.
 * RetrieveSessionInfo looks a session up by string id, and RetrieveSessions returns a list of
 * SessionInfo. ClearSessionDatabase takes an array of ids. Every method takes the ticket first,
 * and the calls that change state return an int.
 */
using System;
using armi4net;

namespace proarmiapi.Api
{
	#region CSharpCodeGenerator generated code

	public interface ISessionManagerService : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		Session NewSession(String ticket, Project project);

		/// <summary>
		/// The five arguments sit at wire positions 0 to 4, as given in StartSession.InArg.ID.
		/// priorityAdjustment and scheduledAt are plain ints, so their values must fit the int
		/// range.
		/// </summary>
		int StartSession(String ticket, Session session, String licenseName, int priorityAdjustment, int scheduledAt);

		int InterruptSession(String ticket, Session session);

		int SetRequestInfo(String ticket, Session session, RequestInfo requestInfo);

		SessionInfo RetrieveSessionInfo(String ticket, String sessionId);

		/// <summary>
		/// This is the only result in this contract that is a list of records rather than a single
		/// value.
		/// </summary>
		System.Collections.Generic.IList<SessionInfo> RetrieveSessions(String ticket);

		int ClearSessionDatabase(String ticket, String[] id);

	}

	internal class SessionManagerServiceIds
	{
		public class Method
		{
			/// <summary>
			/// Nine names at indexes 0 to 8, matching Method.ID: NewSession is 2 and
			/// ClearSessionDatabase is 8.
			/// </summary>
			public static String[] Names = {
				"heartbeat",
				"getVersion",
				"NewSession",
				"StartSession",
				"InterruptSession",
				"SetRequestInfo",
				"RetrieveSessionInfo",
				"RetrieveSessions",
				"ClearSessionDatabase"
			};
			public class heartbeat
			{
				public class InArg
				{
					public static String[] Names = {
						};
					}
				public class OutArg
				{
					public static String[] Names = {
						};
					}
				}
			public class getVersion
			{
				public class InArg
				{
					public static String[] Names = {
						};
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class NewSession
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"project"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int project= 1;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class StartSession
			{
				public class InArg
				{
					/// <summary>
					/// This order must match InArg.ID and the parameter order of StartSession. For
					/// example, licenseName is at index 2 in all three.
					/// </summary>
					public static String[] Names = {
						"ticket",
						"session",
						"licenseName",
						"priorityAdjustment",
						"scheduledAt"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int session= 1;
						public const int licenseName= 2;
						public const int priorityAdjustment= 3;
						public const int scheduledAt= 4;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class InterruptSession
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"session"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int session= 1;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class SetRequestInfo
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"session",
						"requestInfo"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int session= 1;
						public const int requestInfo= 2;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class RetrieveSessionInfo
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"sessionId"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int sessionId= 1;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class RetrieveSessions
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket"
						};
					public class ID
					{
						public const int ticket= 0;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class ClearSessionDatabase
			{
				public class InArg
				{
					/// <summary>
					/// id is a string array passed in one slot, index 1, so clearing several ids
					/// still uses a single argument.
					/// </summary>
					public static String[] Names = {
						"ticket",
						"id"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int id= 1;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class ID
			{
				public const int heartbeat= 0;
				public const int getVersion= 1;
				public const int NewSession= 2;
				public const int StartSession= 3;
				public const int InterruptSession= 4;
				public const int SetRequestInfo= 5;
				public const int RetrieveSessionInfo= 6;
				public const int RetrieveSessions= 7;
				public const int ClearSessionDatabase= 8;
			}
			}
		}

	#endregion
}
