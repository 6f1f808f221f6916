/*
 * Holds the name tables and integer IDs for the iterator callback's remote methods and their
 * arguments. Each Names array lists method or argument names in wire order, and each ID constant
 * is that name's index in its array, matching how the skeletons here pass a Names array to
 * enterScope and an ID to each extract or insert call. Keep arrays and constants in step when
 * editing.
 */
namespace rapi4net.RAPI {
class IteratorCallBackIds {
  public static class Method {
    /// <summary>
    /// Position here equals the constant in Method.ID below; for example, onIntData sits at index 3
    /// and ID.onIntData is 3.
    /// </summary>
    static public string[] Names = {"heartbeat","getVersion","onDoubleData","onIntData","onBoolData","onStringData"} ;

    public static class heartbeat {
      public static class InArg {
        /// <summary>
        /// An empty array means the scope carries no arguments, as in the heartbeat handlers that
        /// enter and leave a scope with nothing read in between.
        /// </summary>
        public static string[] Names= {};
      };
      public static class OutArg {
        public static string[] Names= {};
      };
    };
    public static class getVersion {
      public static class InArg {
        public static string[] Names= {};
      };
      public static class OutArg {
        public static string[] Names= {"returnValue"};
        public static class ID {
          /// <summary>
          /// Index 0 of OutArg.Names; getVersion handlers insert the version string under this ID.
          /// </summary>
          public const int returnValue = 0;
        }
      };
    };
    public static class onDoubleData {
      public static class InArg {
        /// <summary>
        /// All four data callbacks share these five argument names and IDs; only their method IDs
        /// differ.
        /// </summary>
        public static string[] Names= {"requestNr","seqNr","tuples","values","status"};
        public static class ID {
          public const int requestNr = 0;
          public const int seqNr = 1;
          public const int tuples = 2;
          public const int values = 3;
          public const int status = 4;
        }
      };
      public static class OutArg {
        public static string[] Names= {};
      };
    };
    public static class onIntData {
      public static class InArg {
        public static string[] Names= {"requestNr","seqNr","tuples","values","status"};
        public static class ID {
          public const int requestNr = 0;
          public const int seqNr = 1;
          public const int tuples = 2;
          public const int values = 3;
          public const int status = 4;
        }
      };
      public static class OutArg {
        public static string[] Names= {};
      };
    };
    public static class onBoolData {
      public static class InArg {
        public static string[] Names= {"requestNr","seqNr","tuples","values","status"};
        public static class ID {
          public const int requestNr = 0;
          public const int seqNr = 1;
          public const int tuples = 2;
          public const int values = 3;
          public const int status = 4;
        }
      };
      public static class OutArg {
        public static string[] Names= {};
      };
    };
    public static class onStringData {
      public static class InArg {
        public static string[] Names= {"requestNr","seqNr","tuples","values","status"};
        public static class ID {
          public const int requestNr = 0;
          public const int seqNr = 1;
          public const int tuples = 2;
          public const int values = 3;
          public const int status = 4;
        }
      };
      public static class OutArg {
        public static string[] Names= {};
      };
    };
    /// <summary>
    /// Values must stay distinct, since skeleton dispatch switches on the method ID and C# rejects
    /// duplicate case labels.
    /// </summary>
    public static class ID {
      public const int heartbeat = 0;
      public const int getVersion = 1;
      public const int onDoubleData = 2;
      public const int onIntData = 3;
      public const int onBoolData = 4;
      public const int onStringData = 5;
    };
  };

};

} // namespace rapi4net.RAPI
