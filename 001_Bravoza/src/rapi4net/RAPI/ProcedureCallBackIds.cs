 /*
  * Name tables and index constants for the procedure callback interface. Method.Names lists four
  * methods, and each name's position equals its Method.ID constant. InArg and OutArg list argument
  * names per direction, with ID constants for the non-empty lists. Every OutArg list here is
  * empty.
  */
 namespace rapi4net.RAPI { 


    class ProcedureCallBackIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"onProcedureFinished",
		"onProcedureCancelled",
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
	    /// requestNr, result and status at 0 to 2; requestNr is also argument 0 of
	    /// ProcedureIds.run.
	    /// </summary>
	    public static class onProcedureFinished
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"result",
			"status",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int result = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// Carries only requestNr, at index 0.
	    /// </summary>
	    public static class onProcedureCancelled
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int onProcedureFinished = 2;
		public const int onProcedureCancelled = 3;
	    }
	}
    }
} 
