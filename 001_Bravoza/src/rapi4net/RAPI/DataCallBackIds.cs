 /*
  * Name tables and index constants for the data callback interface. Method.Names lists the
  * methods, and the position of each name equals its constant in Method.ID. Each method's InArg
  * and OutArg classes list the argument names on that side, and ID constants give each name's
  * position. A side with no arguments has an empty Names array and no ID class.
  */
 namespace rapi4net.RAPI { 


    class DataCallBackIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"flushComplete",
		"onData",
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
	    /// requestNr is the same argument name that the flush methods in DataIds send at index 0;
	    /// status follows it at 1.
	    /// </summary>
	    public static class flushComplete
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"status",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int status = 1;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// Four inputs and no outputs; status comes last at index 3, after the requestNr, offset
	    /// and elements of the block.
	    /// </summary>
	    public static class onData
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"offset",
			"elements",
			"status",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int offset = 1;
			public const int elements = 2;
			public const int status = 3;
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
		public const int flushComplete = 2;
		public const int onData = 3;
	    }
	}
    }
} 
