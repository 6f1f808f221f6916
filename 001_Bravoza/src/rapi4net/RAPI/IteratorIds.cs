 /*
  * Name tables and index constants for the iterator interface, which has six methods. The position
  * of each method in Method.Names equals its Method.ID constant. Per method, InArg and OutArg list
  * argument names for each direction, and ID constants index those lists. Only reset has outputs;
  * requestNextBlock and requestSearchBlocks send inputs only.
  */
 namespace rapi4net.RAPI { 


    class IteratorIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"reset",
		"requestNextBlock",
		"requestSearchBlocks",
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
	    /// firstValidRequestNr is input only, so dataVersion and status move from 1, 2 in to 0, 1
	    /// out; note the capital V here, unlike dataversion in DataIds.
	    /// </summary>
	    public static class reset
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"firstValidRequestNr",
			"dataVersion",
			"status",
		    };

		    public static class ID
		    {
			public const int firstValidRequestNr = 0;
			public const int dataVersion = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"dataVersion",
			"status",
		    };

		    public static class ID
		    {
			public const int dataVersion = 0;
			public const int status = 1;
		    }
		}
	    }

	    /// <summary>
	    /// A single requestNr input and no output; requestNr is also argument 0 of
	    /// DataCallBackIds.onData.
	    /// </summary>
	    public static class requestNextBlock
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

	    /// <summary>
	    /// Three inputs at 0 to 2, firstValidRequestNr, nrBlocks and tuple, and nothing returned.
	    /// </summary>
	    public static class requestSearchBlocks
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"firstValidRequestNr",
			"nrBlocks",
			"tuple",
		    };

		    public static class ID
		    {
			public const int firstValidRequestNr = 0;
			public const int nrBlocks = 1;
			public const int tuple = 2;
		    }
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
	    /// Values 0 to 5 follow the order of Method.Names.
	    /// </summary>
	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int reset = 2;
		public const int requestNextBlock = 3;
		public const int requestSearchBlocks = 4;
		public const int close = 5;
	    }
	}
    }
} 
