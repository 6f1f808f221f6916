 /*
  * Name tables and index constants for the methods of the data interface, from scalar setup and
  * iterators through typed flushes to close. Method.Names lists the methods, and each one's
  * position equals its constant in Method.ID. For each method, InArg and OutArg list the argument
  * names on each side, and ID constants give every name's index in its own list. A name that
  * appears on both sides often has different indexes, because arguments sent only one way shift
  * the rest. A side without arguments has an empty Names array and no ID class.
  */
 namespace rapi4net.RAPI { 


    class DataIds
    {
	public static class Method
	{
	    /// <summary>
	    /// Position here equals the Method.ID constant, for example Names[13] is "flushDoubles" and
	    /// ID.flushDoubles is 13, so adding or reordering a method means changing both in step.
	    /// </summary>
	    public static string[] Names = { 
		"heartbeat",
		"getVersion",
		"initData",
		"initSetData",
		"initScalar",
		"openIterator",
		"openFilteredIterator",
		"getCardinality",
		"empty",
		"getSetData",
		"getRange",
		"find",
		"setScalarValue",
		"flushDoubles",
		"flushInts",
		"flushBools",
		"flushStrings",
		"flushInserts",
		"flushDeletes",
		"openDataView",
		"close",
	    };

	    /// <summary>
	    /// No arguments in either direction, so neither side has an ID class.
	    /// </summary>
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
	    /// idCallBack is sent only on input; status appears on both sides but sits at 1 in and 0
	    /// out, because the output list drops idCallBack and ends with returnValue.
	    /// </summary>
	    public static class initData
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
	    /// Same layout as initData: idCallBack and status in, status and returnValue out, with
	    /// status at 1 in and 0 out.
	    /// </summary>
	    public static class initSetData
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
	    /// All four names appear on both sides in the same order, so here the input and output IDs
	    /// coincide, with status at 3 in both.
	    /// </summary>
	    public static class initScalar
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"defvalue",
			"val",
			"readOnly",
			"status",
		    };

		    public static class ID
		    {
			public const int defvalue = 0;
			public const int val = 1;
			public const int readOnly = 2;
			public const int status = 3;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"defvalue",
			"val",
			"readOnly",
			"status",
		    };

		    public static class ID
		    {
			public const int defvalue = 0;
			public const int val = 1;
			public const int readOnly = 2;
			public const int status = 3;
		    }
		}
	    }

	    /// <summary>
	    /// A worked shift: iteratorCallBack is input only, so blocksize, dataversion and status
	    /// move from 1, 2, 3 in to 0, 1, 2 out, and returnValue takes 3.
	    /// </summary>
	    public static class openIterator
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"iteratorCallBack",
			"blocksize",
			"dataversion",
			"status",
		    };

		    public static class ID
		    {
			public const int iteratorCallBack = 0;
			public const int blocksize = 1;
			public const int dataversion = 2;
			public const int status = 3;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"blocksize",
			"dataversion",
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int blocksize = 0;
			public const int dataversion = 1;
			public const int status = 2;
			public const int returnValue = 3;
		    }
		}
	    }

	    /// <summary>
	    /// Like openIterator with filter inserted at input 1, which pushes blocksize, dataversion
	    /// and status one place further on input only; the output list matches openIterator's
	    /// exactly.
	    /// </summary>
	    public static class openFilteredIterator
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"iteratorCallBack",
			"filter",
			"blocksize",
			"dataversion",
			"status",
		    };

		    public static class ID
		    {
			public const int iteratorCallBack = 0;
			public const int filter = 1;
			public const int blocksize = 2;
			public const int dataversion = 3;
			public const int status = 4;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"blocksize",
			"dataversion",
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int blocksize = 0;
			public const int dataversion = 1;
			public const int status = 2;
			public const int returnValue = 3;
		    }
		}
	    }

	    /// <summary>
	    /// status goes both ways at index 0, and only the output adds returnValue at 1.
	    /// </summary>
	    public static class getCardinality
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
	    /// A single status argument at index 0 on both sides, and no returnValue.
	    /// </summary>
	    public static class empty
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
	    /// Takes only requestNr and returns nothing, so OutArg has no ID class.
	    /// </summary>
	    public static class getSetData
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

	    public static class getRange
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
	    /// tuple is input only, so val and status slide from 1, 2 in to 0, 1 out, and returnValue
	    /// follows at 2.
	    /// </summary>
	    public static class find
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"tuple",
			"val",
			"status",
		    };

		    public static class ID
		    {
			public const int tuple = 0;
			public const int val = 1;
			public const int status = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = { 
			"val",
			"status",
			"returnValue",
		    };

		    public static class ID
		    {
			public const int val = 0;
			public const int status = 1;
			public const int returnValue = 2;
		    }
		}
	    }

	    /// <summary>
	    /// val is input only, so status moves from index 1 in to 0 out.
	    /// </summary>
	    public static class setScalarValue
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"val",
			"status",
		    };

		    public static class ID
		    {
			public const int val = 0;
			public const int status = 1;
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
	    /// The four typed flushes share the layout requestNr, tuples and values at 0 to 2 and
	    /// return nothing; the requestNr name matches the one DataCallBackIds.flushComplete
	    /// carries.
	    /// </summary>
	    public static class flushDoubles
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"tuples",
			"values",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int tuples = 1;
			public const int values = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    public static class flushInts
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"tuples",
			"values",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int tuples = 1;
			public const int values = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    public static class flushBools
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"tuples",
			"values",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int tuples = 1;
			public const int values = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    public static class flushStrings
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"tuples",
			"values",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int tuples = 1;
			public const int values = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// Sends elements in place of tuples and values, plus clearFirst at index 2; no outputs.
	    /// </summary>
	    public static class flushInserts
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"elements",
			"clearFirst",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int elements = 1;
			public const int clearFirst = 2;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// Like flushInserts without clearFirst: requestNr at 0 and elements at 1, and nothing
	    /// returned.
	    /// </summary>
	    public static class flushDeletes
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"requestNr",
			"elements",
		    };

		    public static class ID
		    {
			public const int requestNr = 0;
			public const int elements = 1;
		    }
		}

		public static class OutArg
		{
		    public static string[] Names = {
		    };
		}
	    }

	    /// <summary>
	    /// filter comes before idCallBack here, the reverse of openFilteredIterator where the
	    /// callback is first; only status and returnValue come back.
	    /// </summary>
	    public static class openDataView
	    {
		public static class InArg
		{
		    public static string[] Names = { 
			"filter",
			"idCallBack",
			"status",
		    };

		    public static class ID
		    {
			public const int filter = 0;
			public const int idCallBack = 1;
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
	    /// No arguments either way, like heartbeat.
	    /// </summary>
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
	    /// Values 0 to 20 follow the order of Method.Names, so the two must change together.
	    /// </summary>
	    public static class ID
	    {
		public const int heartbeat = 0;
		public const int getVersion = 1;
		public const int initData = 2;
		public const int initSetData = 3;
		public const int initScalar = 4;
		public const int openIterator = 5;
		public const int openFilteredIterator = 6;
		public const int getCardinality = 7;
		public const int empty = 8;
		public const int getSetData = 9;
		public const int getRange = 10;
		public const int find = 11;
		public const int setScalarValue = 12;
		public const int flushDoubles = 13;
		public const int flushInts = 14;
		public const int flushBools = 15;
		public const int flushStrings = 16;
		public const int flushInserts = 17;
		public const int flushDeletes = 18;
		public const int openDataView = 19;
		public const int close = 20;
	    }
	}
    }
} 
