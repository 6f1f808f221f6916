/*
 * Declares the remote contract for message connections, plus the name and ID tables that address
 * it. CreateConnection takes a ticket and an IMessageListenerService and returns a ConnectionInfo.
 * Queues are added to or removed from a connection by string queueId and connectionId, and
 * TerminateConnection ends a connection by its id. Every method takes the ticket as its first
 * argument, and the three calls that change or end a connection return an int. MessagingServiceIds
 * keeps names in arrays whose positions match the ID constants.
 */
using System;
using armi4net;

namespace proarmiapi.Api
{
	#region CSharpCodeGenerator generated code

	public interface IMessagingService : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		int TerminateConnection(String ticket, String connectionId);

		/// <summary>
		/// listener is an interface type rather than a record, so it travels as an object, in the
		/// same way that IFileRetriever does in the storage skeleton.
		/// </summary>
		ConnectionInfo CreateConnection(String ticket, IMessageListenerService listener);

		int AddQueueToConnection(String ticket, String queueId, String connectionId);

		int RemoveQueueFromConnection(String ticket, String queueId, String connectionId);

	}

	internal class MessagingServiceIds
	{
		public class Method
		{
			/// <summary>
			/// Array positions equal the IDs in Method.ID. TerminateConnection is 2 because it is
			/// declared first among the connection calls, ahead of CreateConnection at 3.
			/// </summary>
			public static String[] Names = {
				"heartbeat",
				"getVersion",
				"TerminateConnection",
				"CreateConnection",
				"AddQueueToConnection",
				"RemoveQueueFromConnection"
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
			public class TerminateConnection
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"connectionId"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int connectionId= 1;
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
			public class CreateConnection
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"listener"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int listener= 1;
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
			public class AddQueueToConnection
			{
				public class InArg
				{
					/// <summary>
					/// AddQueueToConnection and RemoveQueueFromConnection use the same argument
					/// layout: ticket 0, queueId 1, connectionId 2. Any change to one layout should
					/// be checked against the other.
					/// </summary>
					public static String[] Names = {
						"ticket",
						"queueId",
						"connectionId"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int queueId= 1;
						public const int connectionId= 2;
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
			public class RemoveQueueFromConnection
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"queueId",
						"connectionId"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int queueId= 1;
						public const int connectionId= 2;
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
				public const int TerminateConnection= 2;
				public const int CreateConnection= 3;
				public const int AddQueueToConnection= 4;
				public const int RemoveQueueFromConnection= 5;
			}
			}
		}

	#endregion
}
