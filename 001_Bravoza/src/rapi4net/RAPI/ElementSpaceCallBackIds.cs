 /*
  * Name tables and index constants for the element space callback interface. Method.Names holds
  * four methods, and each name's position equals its constant in Method.ID. Every InArg and OutArg
  * class lists the argument names for that direction. Where a list is non-empty, ID constants give
  * each name's index. None of these callbacks has an output argument, so each OutArg list is
  * empty.
  */
 namespace rapi4net.RAPI { 


    class ElementSpaceCallBackIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"onElementNames",
		"newElementNumbers",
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
	    /// Five inputs in the order requestNr, totalLength, offset, names and status; the requestNr
	    /// name matches argument 0 of ElementSpaceIds.getLabels and sendNewLabels.
	    /// </summary>
	    public static class onElementNames
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"totalLength",
			"offset",
			"names",
			"status",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int totalLength = 1;
			public const int offset = 2;
			public const int names = 3;
			public const int status = 4;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// nrs sits at 1 between requestNr and status; like onElementNames it returns nothing.
	    /// </summary>
	    public static class newElementNumbers
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"nrs",
			"status",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int nrs = 1;
			public const int status = 2;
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
		public const int onElementNames = 2;
		public const int newElementNumbers = 3;
	    }
	}
    }
} 
