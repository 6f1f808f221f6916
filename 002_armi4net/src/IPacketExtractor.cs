/*
 * Reads typed values out of a packet by integer field id, each into a ref parameter so the
 * caller's variable receives the result. It covers scalars, records, objects and sequences of
 * each, while enterScope and leaveScope bracket reads inside a named field scope.
 */
using System.Collections.Generic;

namespace armi4net

{
	public interface IPacketExtractor
	{
		IPacket Packet { get; }

		/// <summary>
		/// Takes a field-name array of the kind IRecord.getFieldNameScope returns.
		/// </summary>
		void enterScope(string[] strFieldNameScope);
		void leaveScope();

		void extractString(int id, ref string strVal);
		void extractBool(int id, ref bool val);
		void extractByte(int id, ref byte val);
		void extractShort(int id, ref short val);
		void extractInt(int id, ref int val);
		void extractLong(int id, ref long val);
		void extractFloat(int id, ref float val);
		void extractDouble(int id, ref double val);
		void extractAny(int id, ref object val);
		/// <summary>
		/// The new() constraint lets the extractor construct a T when it needs one.
		/// </summary>
		void extractRecord<T>(int id, ref T val) where T : IRecord, new();
		void extractObject<T>(int id, ref T val) where T : IObject;

		void extractStringSequence(int id, ref string[] val);
		void extractBoolSequence(int id, ref bool[] val);
		void extractByteSequence(int id, ref byte[] val);
		void extractShortSequence(int id, ref short[] val);
		void extractIntSequence(int id, ref int[] val);
		void extractLongSequence(int id, ref long[] val);
		void extractFloatSequence(int id, ref float[] val);
		void extractDoubleSequence(int id, ref double[] val);
		void extractAnySequence(int id, ref object[] val);
		/// <summary>
		/// The list is passed by ref, so the callee may replace it as well as fill it.
		/// </summary>
		void extractRecordSequence<T>(int id, ref IList<T> aRecordList) where T : IRecord, new();
	}
}
