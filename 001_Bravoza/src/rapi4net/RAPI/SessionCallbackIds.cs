 /*
  * Name tables and index constants for the session callback interface. Each of its four methods
  * has the same position in Method.Names as its constant in Method.ID. InArg and OutArg list
  * argument names per direction, and every OutArg list is empty.
  */
 namespace rapi4net.RAPI { 


    class SessionCallbackIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"onStatusMessage",
		"serverShutdown",
	    };

	    public static class heartbeat
	    {
		public static class InArg
		{
		    public static string[] Names = {
		    };
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    public static class getVersion
	    {
		public static class InArg
		{
		    public static string[] Names = {
		    };
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"returnValue",
		    };

		    public static class ID
		    {
			public const int returnValue = 0;
		    }
		}
	    }

	    /// <summary>
	    /// A single status input at index 0.
	    /// </summary>
	    public static class onStatusMessage
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"status",
		    };

		    public static class ID
		    {
			public const int status = 0;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// No arguments either way, so neither side has an ID class.
	    /// </summary>
	    public static class serverShutdown
	    {
		public static class InArg
		{
		    public static string[] Names = {
		    };
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// Values 0 to 3 follow the order of Method.Names.
	    /// </summary>
	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int onStatusMessage = 2;
		public const int serverShutdown = 3;
	    }
	}
    }
} 
