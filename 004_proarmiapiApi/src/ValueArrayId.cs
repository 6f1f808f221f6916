/*
 * Carries a block of values as a record: three ints, a string array, an int, a list of Tuple
 * records, and separate int, double and string arrays. ValueArray's insertSelf and extractSelf
 * enter the ValueArrayIds scope, handle the nine fields by ID in one fixed order, using the
 * matching sequence call for each array and the record-sequence call for the Tuple list, and leave
 * the scope. ClientRequest sends a list of these as its arguments.
 */
namespace proarmiapi.Api
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using armi4net;

    /// <summary>ValueArray record prototype.</summary>
    public class ValueArray : IRecord
    {
        public int dataType;
        public int dataStorage;
        public int dimension;
        public string[] domainSet;
        public int card;
        public IList<Tuple> tuple;
        public int[] intValue;
        public double[] doubleValue;
        public string[] stringValue;

        /// <summary>
        /// Every array and the list start empty rather than null, and the ints start at zero.
        /// </summary>
        public ValueArray()
        {
            dataType = 0;
            dataStorage = 0;
            dimension = 0;
            domainSet = new string[0];
            card = 0;
            tuple = new List<Tuple>();
            intValue = new int[0];
            doubleValue = new double[0];
            stringValue = new string[0];
        }

        public virtual void extractSelf(IPacketExtractor pe)
        {
            pe.enterScope(getFieldNameScope());
            pe.extractInt(ValueArrayIds.Field.ID.dataType, ref dataType);
            pe.extractInt(ValueArrayIds.Field.ID.dataStorage, ref dataStorage);
            pe.extractInt(ValueArrayIds.Field.ID.dimension, ref dimension);
            pe.extractStringSequence(ValueArrayIds.Field.ID.domainSet, ref domainSet);
            pe.extractInt(ValueArrayIds.Field.ID.card, ref card);
            // The Tuple list is passed by ref at ID 5, so the extractor may replace the list
            // created in the constructor.
            pe.extractRecordSequence<Tuple>(ValueArrayIds.Field.ID.tuple, ref tuple);
            // The three value arrays follow in a fixed order, int, double and then string, at IDs
            // 6 to 8.
            pe.extractIntSequence(ValueArrayIds.Field.ID.intValue, ref intValue);
            pe.extractDoubleSequence(ValueArrayIds.Field.ID.doubleValue, ref doubleValue);
            pe.extractStringSequence(ValueArrayIds.Field.ID.stringValue, ref stringValue);
            pe.leaveScope();
        }

        /// <summary>
        /// All nine fields are written every time, including the value arrays that are empty.
        /// </summary>
        public virtual void insertSelf(IPacketInserter pi)
        {
            pi.enterScope(getFieldNameScope());
            pi.insertInt(ValueArrayIds.Field.ID.dataType, dataType);
            pi.insertInt(ValueArrayIds.Field.ID.dataStorage, dataStorage);
            pi.insertInt(ValueArrayIds.Field.ID.dimension, dimension);
            pi.insertStringSequence(ValueArrayIds.Field.ID.domainSet, domainSet);
            pi.insertInt(ValueArrayIds.Field.ID.card, card);
            pi.insertRecordSequence<Tuple>(ValueArrayIds.Field.ID.tuple, tuple);
            pi.insertIntSequence(ValueArrayIds.Field.ID.intValue, intValue);
            pi.insertDoubleSequence(ValueArrayIds.Field.ID.doubleValue, doubleValue);
            pi.insertStringSequence(ValueArrayIds.Field.ID.stringValue, stringValue);
            pi.leaveScope();
        }

        public string[] getFieldNameScope()
        {
            return ValueArrayIds.Field.Names;
        }
    }

/// <summary>Identifiers for ValueArray.</summary>
class ValueArrayIds
{
	public ValueArrayIds()
    {
	}


	public static class Field
    {
		/// <summary>
		/// Nine names in ID order; "tuple" at index 5 matches ID.tuple.
		/// </summary>
		public static string[] Names =
        {
			"dataType",
			"dataStorage",
			"dimension",
			"domainSet",
			"card",
			"tuple",
			"intValue",
			"doubleValue",
			"stringValue"
		};

		public static class ID
        {
			/// <summary>
			/// Each constant is its name's index in Names; adding a field means appending a name
			/// and the next number, 9.
			/// </summary>
			public const int dataType = 0;
			public const int dataStorage = 1;
			public const int dimension = 2;
			public const int domainSet = 3;
			public const int card = 4;
			public const int tuple = 5;
			public const int intValue = 6;
			public const int doubleValue = 7;
			public const int stringValue = 8;
		}
	}
}
}
