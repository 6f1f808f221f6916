 /*
  * Name tables and index constants for the procedure interface. Method.Names holds seven methods
  * in the order of the Method.ID constants. Each method's InArg and OutArg classes list its
  * argument names for that direction, and ID constants give their indexes where a list is
  * non-empty. cancelRun and close take and return nothing.
  */
 namespace rapi4net.RAPI { 


    class ProcedureIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"initProcedure",
		"getArgument",
		"run",
		"cancelRun",
		"close",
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
	    /// idCallBack is input only, so status moves from 1 in to 0 out, and returnValue follows at
	    /// 1.
	    /// </summary>
	    public static class initProcedure
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"idCallBack",
			"status",
		    };

		    public static class ID
		    {
			public const int idCallBack = 0;
			public const int status = 1;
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
	    /// index is input only, so type, name and status slide from 1 to 3 in down to 0 to 2 out,
	    /// and returnValue takes 3.
	    /// </summary>
	    public static class getArgument
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"index",
			"type",
			"name",
			"status",
		    };

		    public static class ID
		    {
			public const int index = 0;
			public const int type = 1;
			public const int name = 2;
			public const int status = 3;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"type",
			"name",
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int type = 0;
			public const int name = 1;
			public const int status = 2;
			public const int returnValue = 3;
		    }
		}
	    }

	    /// <summary>
	    /// requestNr at 0 and arguments at 1; the outcome arrives with the same requestNr name
	    /// through ProcedureCallBackIds.onProcedureFinished, which has no output.
	    /// </summary>
	    public static class run
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"arguments",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int arguments = 1;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// No arguments in either direction, so neither side has an ID class.
	    /// </summary>
	    public static class cancelRun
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

	    public static class close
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
	    /// Values 0 to 6 follow the order of Method.Names.
	    /// </summary>
	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int initProcedure = 2;
		public const int getArgument = 3;
		public const int run = 4;
		public const int cancelRun = 5;
		public const int close = 6;
	    }
	}
    }
} 
