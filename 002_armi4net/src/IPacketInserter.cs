/*
 * Write-side counterpart of IPacketExtractor: each insert call adds a value under an integer field
 * id, with the same scope methods and the same set of scalar, record, object and sequence types.
 */
using System.Collections.Generic;

namespace armi4net

{
	public interface IPacketInserter
	{
		IPacket getPacket();

		void enterScope(string[] strFieldNameScope);
		void leaveScope();

		void insertString(int id, string strVal);
		void insertBool(int id, bool val);
		void insertByte(int id, byte val);
		void insertShort(int id, short val);
		void insertInt(int id, int val);
		void insertLong(int id, long val);
		void insertFloat(int id, float val);
		void insertDouble(int id, double val);
		void insertAny(int id, object val);
		void insertRecord(int id, IRecord val);
		void insertObject<T>(int id, T val) where T : IObject;

		void insertStringSequence(int id, string[] val);
		void insertBoolSequence(int id, bool[] val);
		void insertByteSequence(int id, byte[] val);
		void insertShortSequence(int id, short[] val);
		void insertIntSequence(int id, int[] val);
		void insertLongSequence(int id, long[] val);
		void insertFloatSequence(int id, float[] val);
		void insertDoubleSequence(int id, double[] val);
		void insertAnySequence(int id, object[] val);
		/// <summary>
		/// Unlike extractRecordSequence, T needs no new() constraint and the list is passed by
		/// value.
		/// </summary>
		void insertRecordSequence<T>(int id, IList<T> aRecordList) where T : IRecord;
	}
}
