/*
 * Wraps one string array, index, as a record and moves it through an armi4net packet. Tuple's
 * insertSelf and extractSelf enter the TupleIds scope, handle the array as a string sequence at ID
 * 0, and leave the scope. ValueArray carries a list of these.
 */
namespace proarmiapi.Api
{
    using System;
    using armi4net;

    /// <summary>Tuple record prototype.</summary>
    public class Tuple : IRecord
    {
        public string[] index;

        /// <summary>
        /// index starts as a zero-length array, not null.
        /// </summary>
        public Tuple()
        {
            index = new string[0];
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractStringSequence(TupleIds.Field.ID.index, ref index);
            pe.leaveScope();
        }

        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertStringSequence(TupleIds.Field.ID.index, index);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return TupleIds.Field.Names;
        }
    }

/// <summary>Identifiers for Tuple.</summary>
class TupleIds
{
	public TupleIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// A single name, whose position 0 matches ID.index.
		/// </summary>
		public static string[] Names =
        {
			"index"
		};

		public static class ID
        {
			public const int index = 0;
		}
	}
}
}
