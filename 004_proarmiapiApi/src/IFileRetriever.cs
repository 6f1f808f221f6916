/*
 * Declares the remote contract for a file source that a peer reads in pieces, plus the name and ID
 * tables that address it. A reader can ask for the size, name and local path, pull byte ranges
 * with GetBytes, and report an int status through TransferComplete. In the storage skeleton, an
 * IFileRetriever is the argument of PutObjectVersion and the result of GetObjectVersion. In both
 * cases it is carried with extractObject and insertObject rather than as a string or record.
 * FileRetrieverIds keeps method and argument names in arrays whose positions match the ID
 * constants.
 */
using System;
using armi4net;

namespace proarmiapi.Api
{
	#region CSharpCodeGenerator generated code

	public interface IFileRetriever : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		int GetSize();

		String GetName();

		String GetLocalFilePath();

		/// <summary>
		/// offset and size are ints, and GetSize also returns an int, so positions and lengths in
		/// this contract are limited to the int range.
		/// </summary>
		Byte[] GetBytes(int offset, int size);

		int TransferComplete(int status);

	}

	internal class FileRetrieverIds
	{
		public class Method
		{
			/// <summary>
			/// The position in this array equals the method ID. heartbeat 0 and getVersion 1 come
			/// first, so the interface's own methods run from GetSize at 2 to TransferComplete at
			/// 6.
			/// </summary>
			public static String[] Names = {
				"heartbeat",
				"getVersion",
				"GetSize",
				"GetName",
				"GetLocalFilePath",
				"GetBytes",
				"TransferComplete"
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
			public class GetSize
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
			public class GetName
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
			public class GetLocalFilePath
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
			public class GetBytes
			{
				public class InArg
				{
					public static String[] Names = {
						"offset",
						"size"
						};
					/// <summary>
					/// offset is argument 0 and size is argument 1. This matches both the order in
					/// Names and the parameter order of GetBytes.
					/// </summary>
					public class ID
					{
						public const int offset= 0;
						public const int size= 1;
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
			public class TransferComplete
			{
				public class InArg
				{
					public static String[] Names = {
						"status"
						};
					public class ID
					{
						public const int status= 0;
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
				public const int GetSize= 2;
				public const int GetName= 3;
				public const int GetLocalFilePath= 4;
				public const int GetBytes= 5;
				public const int TransferComplete= 6;
			}
			}
		}

	#endregion
}
