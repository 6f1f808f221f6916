namespace armi4net.Implementation
{
    using armi4net.internals;

    internal class DispatchIds
	{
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
