/*
 * Declares the remote contract for logging in, plus the name and ID tables that address its
 * methods and arguments. IAuthenticationService extends IObject with the two version checks and
 * Login, which takes four strings and returns a string. AuthenticationServiceIds lists the method
 * names in the same order as their numeric IDs, so Names[ID.Login] is "Login". Each method also
 * has InArg and OutArg name arrays whose positions match their own ID constants.
 */
using System;
using armi4net;

namespace proarmiapi.Api
{
	#region CSharpCodeGenerator generated code

	public interface IAuthenticationService : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		string Login(String dnsName, String environment, String username, String password);

	}

	internal class AuthenticationServiceIds
	{
		public class Method
		{
			/// <summary>
			/// The position in this array is the method ID below: heartbeat 0, getVersion 1, Login
			/// 2. Reordering one list without the other would pair names with the wrong IDs.
			/// </summary>
			public static String[] Names = {
				"heartbeat",
				"getVersion",
				"Login"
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
			public class Login
			{
				public class InArg
				{
					public static String[] Names = {
						"dnsName",
						"environment",
						"username",
						"password"
						};
					/// <summary>
					/// Each constant is the argument's position in Names above. For example,
					/// password is 3 and Names[3] is "password", which is also the fourth parameter
					/// of Login.
					/// </summary>
					public class ID
					{
						public const int dnsName= 0;
						public const int environment= 1;
						public const int username= 2;
						public const int password= 3;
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
				public const int Login= 2;
			}
			}
		}

	#endregion
}
