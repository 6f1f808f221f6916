namespace armi4net.Implementation
{
    using armi4net.internals;

    internal class DispatchIds
	{
		/// <summary>
		/// The type byte of a dispatch record; the values are DispatchInfoHack's record ids.
		/// </summary>
		public enum OperationType : byte
		{
			ERROR = DispatchInfoHack.IdError,
			INVOKE = DispatchInfoHack.IdInvoke,
			NOTIFY = DispatchInfoHack.IdNotify,
			RESPONSE = DispatchInfoHack.IdResult
		}

		public static class Field
		{
			/// <summary>
			/// Field names indexed by field id; index 0 matches ID.Dispatch.
			/// </summary>
			public static string[] Names = {"Dispatch", "methodId"};
			public static class ID
			{
				public const int Dispatch = 0; 
			}
		}
	}
}
