 /*
  * Name tables and index constants for the server interface and its three methods. Each method's
  * position in Method.Names equals its constant in Method.ID. InArg and OutArg list the argument
  * names per direction, with ID constants where a list has entries.
  */
 namespace rapi4net.RAPI { 


    class ServerIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"createSession",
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
	    /// apiVersion and callback are input only, so status moves from 2 in to 0 out, followed by
	    /// returnValue at 1.
	    /// </summary>
	    public static class createSession
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"apiVersion",
			"callback",
			"status",
		    };

		    public static class ID
		    {
			public const int apiVersion = 0;
			public const int callback = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int status = 0;
			public const int returnValue = 1;
		    }
		}
	    }

	    /// <summary>
	    /// Values 0 to 2 follow the order of Method.Names.
	    /// </summary>
	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int createSession = 2;
	    }
	}
    }
} 
