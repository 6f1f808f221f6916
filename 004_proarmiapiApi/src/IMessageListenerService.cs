/*
 * Declares the callback contract through which a client receives messages, along with its name and
 * ID tables. An IMessageListenerService is the listener argument of
 * IMessagingService.CreateConnection, so it is handed to the messaging side as an object.
 * SendAsyncMessage takes a ticket and a MessageData and returns void. Its OutArg list is empty, so
 * its reply carries no values.
 */
using System;
using armi4net;

namespace proarmiapi.Api
{
	#region CSharpCodeGenerator generated code

	public interface IMessageListenerService : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		void SendAsyncMessage(String ticket, MessageData message);

	}

	internal class MessageListenerServiceIds
	{
		public class Method
		{
			public static String[] Names = {
				"heartbeat",
				"getVersion",
				"SendAsyncMessage"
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
			public class SendAsyncMessage
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"message"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int message= 1;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						};
					}
				}
			/// <summary>
			/// SendAsyncMessage is ID 2 because it follows the heartbeat and getVersion entries
			/// that begin every service table here.
			/// </summary>
			public class ID
			{
				public const int heartbeat= 0;
				public const int getVersion= 1;
				public const int SendAsyncMessage= 2;
			}
			}
		}

	#endregion
}
