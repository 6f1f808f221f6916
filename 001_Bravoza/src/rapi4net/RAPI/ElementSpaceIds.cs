 /*
  * Name tables and index constants for the element space interface. Method.Names and Method.ID
  * agree position by position on its four methods. In each method, the InArg and OutArg lists give
  * argument names, and ID constants give their indexes. The two label methods take inputs only and
  * have empty output lists.
  */
 namespace rapi4net.RAPI { 


    class ElementSpaceIds
    {
	public static class Method
	{
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"getLabels",
		"sendNewLabels",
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

	    public static class getLabels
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
	    /// requestNr at 0 and labels at 1; no outputs, so OutArg has no ID class.
	    /// </summary>
	    public static class sendNewLabels
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"labels",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int labels = 1;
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
		public const int getLabels = 2;
		public const int sendNewLabels = 3;
	    }
	}
    }
} 
