/*
 * Names and integer ids for the object-store calls. Each Names array is index-aligned with its ID
 * constants, so Method.Names[ID.getObjectId] is "getObjectId" and
 * getObjectId.InArg.Names[ID.objectName] is "objectName". The skeleton passes these arrays to
 * enterScope.
 */
namespace armi4net.internals
{
	internal class ObjectStoreIds
	{
		public static class Method
		{
			public static string[] Names = { "heartbeat", "getVersion", "getObjectId" };
			
			public static class heartbeat
			{
				public static class InArg
				{
					public static string[] Names = {  };
				}
				public static class OutArg
				{
					public static string[] Names = {  };
				}
			}
			
			public static class getVersion
			{
				public static class InArg
				{
					public static string[] Names = {  };
				}
				public static class OutArg
				{
					public static string[] Names = { "returnValue" };
					public static class ID
					{
						public const int returnValue = 0;
					}
				}
			}
			
			public static class getObjectId
			{
				public static class InArg
				{
					public static string[] Names = { "objectName" };
					public static class ID
					{
						public const int objectName = 0;
					}
				}
				public static class OutArg
				{
					public static string[] Names = { "returnValue" };
					public static class ID
					{
						public const int returnValue = 0;
					}
				}
			}
			
			/// <summary>
			/// These must match the literal cases in ObjectStoreSkeleton.invokePacket and the order
			/// of Method.Names.
			/// </summary>
			public static class ID
			{
				public const int heartbeat = 0;
				public const int getVersion = 1;
				public const int getObjectId = 2;
			}
		}
	}
}
