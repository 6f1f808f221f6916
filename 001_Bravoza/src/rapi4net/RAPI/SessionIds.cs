 /*
  * Name tables and index constants for the session interface: opening a project, fetching data,
  * procedures and element spaces, querying changes, and closing. Method.Names and Method.ID agree
  * position by position on nine methods. Each method's InArg and OutArg list its argument names
  * per direction, with ID constants giving each name's index in its own list. Names sent only on
  * input shift the output indexes of the rest, while names kept in the same order on both sides
  * keep their indexes.
  */
 namespace rapi4net.RAPI { 


    class SessionIds
    {
	public static class Method
	{
	    /// <summary>
	    /// Position here equals the Method.ID constant, for example Names[5] is "getElementSpace"
	    /// and ID.getElementSpace is 5.
	    /// </summary>
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"openProject",
		"getData",
		"getProcedure",
		"getElementSpace",
		"getChanged",
		"closeAllData",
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
	    /// projectName and options are input only, so status moves from index 2 in to 0 out.
	    /// </summary>
	    public static class openProject
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"projectName",
			"options",
			"status",
		    };

		    public static class ID
		    {
			public const int projectName = 0;
			public const int options = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"status",
		    };

		    public static class ID
		    {
			public const int status = 0;
		    }
		}
	    }

	    /// <summary>
	    /// Name and type appear at 0 and 1 on both sides and status at 2, so their IDs match; only
	    /// the output adds returnValue at 3.
	    /// </summary>
	    public static class getData
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"Name",
			"type",
			"status",
		    };

		    public static class ID
		    {
			public const int Name = 0;
			public const int type = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"Name",
			"type",
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int Name = 0;
			public const int type = 1;
			public const int status = 2;
			public const int returnValue = 3;
		    }
		}
	    }

	    /// <summary>
	    /// Like getData without type: Name and status keep indexes 0 and 1 on both sides, and
	    /// returnValue takes output 2.
	    /// </summary>
	    public static class getProcedure
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"Name",
			"status",
		    };

		    public static class ID
		    {
			public const int Name = 0;
			public const int status = 1;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"Name",
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int Name = 0;
			public const int status = 1;
			public const int returnValue = 2;
		    }
		}
	    }

	    /// <summary>
	    /// elementSpaceName and esCallBack are input only, so status moves from 2 in to 0 out, and
	    /// returnValue follows at 1.
	    /// </summary>
	    public static class getElementSpace
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"elementSpaceName",
			"esCallBack",
			"status",
		    };

		    public static class ID
		    {
			public const int elementSpaceName = 0;
			public const int esCallBack = 1;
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
	    /// All three names appear on both sides in the same order, so input and output IDs
	    /// coincide, with status at 2.
	    /// </summary>
	    public static class getChanged
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"ChangedData",
			"ChangedElementSpaces",
			"status",
		    };

		    public static class ID
		    {
			public const int ChangedData = 0;
			public const int ChangedElementSpaces = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"ChangedData",
			"ChangedElementSpaces",
			"status",
		    };

		    public static class ID
		    {
			public const int ChangedData = 0;
			public const int ChangedElementSpaces = 1;
			public const int status = 2;
		    }
		}
	    }

	    /// <summary>
	    /// status alone at index 0 on both sides.
	    /// </summary>
	    public static class closeAllData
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
			"status",
		    };

		    public static class ID
		    {
			public const int status = 0;
		    }
		}
	    }

	    /// <summary>
	    /// Same shape as closeAllData, with status at 0 in and out; unlike the close methods of the
	    /// other interfaces, it carries a status.
	    /// </summary>
	    public static class close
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
			"status",
		    };

		    public static class ID
		    {
			public const int status = 0;
		    }
		}
	    }

	    /// <summary>
	    /// Values 0 to 8 follow the order of Method.Names, so the two must change together.
	    /// </summary>
	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int openProject = 2;
		public const int getData = 3;
		public const int getProcedure = 4;
		public const int getElementSpace = 5;
		public const int getChanged = 6;
		public const int closeAllData = 7;
		public const int close = 8;
	    }
	}
    }
} 
