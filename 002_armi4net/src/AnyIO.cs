/*
 * Encodes and decodes values of dynamic type on packets by writing a one-byte type id ahead of
 * each value's payload. AnyIO keeps two lookup tables, one from CLR type to handler for writing
 * and one from type id to handler for reading. The constructor fills both tables with one nested
 * handler per supported scalar or array type. put picks a handler by the value's runtime type,
 * writes its id and then lets the handler write the payload. get reads the id back and lets the
 * matching handler read the payload, so the same handler must serve both sides.
 */
namespace
	armi4net.binenc

{

	using System;

	using System.Collections.Generic;

	/// <summary>
	/// Performs 'get'/'put'-operations of <c>any</c>-types onto <c>PacketInserter</c>s/<c>PacketExtractor</c>s.
	/// </summary>
	internal class AnyIO
	{
		// 
		// maps CLR types to their IO handlers
		// 
		private Dictionary<System.Type, IAnyIO> m_mapClazz2AnyIO = new Dictionary<System.Type, IAnyIO>();
		/// <summary>
		/// Mirrors m_mapClazz2AnyIO, keyed by the id each handler writes, so get can find the
		/// handler that put used.
		/// </summary>
		private Dictionary<byte, IAnyIO> m_mapPT2AnyIO = new Dictionary<byte, IAnyIO>();  // maps appropriate type ids back to C#-classes
		
		/// <summary>
		/// Scalar ids step by 4, and a sequence id is its scalar id plus CT_Sequence, so int is 16
		/// and int[] is 17. No handler registers id 0 itself, so a bare Any id fails in get, while
		/// object[] uses 0 + 1 = 1.
		/// </summary>
		private static byte PT_Any = 0;                     // primitive type : Any
		private static byte PT_Bool = 4;                    //                : bool
		private static byte PT_Byte = 8;                    //                : byte
		private static byte PT_Short = 12;                  //                : short
		private static byte PT_Int = 16;                    //                : int
		private static byte PT_Long = 20;                   //                : long
		private static byte PT_Float = 24;                  //                : float
		private static byte PT_Double = 28;                 //                : double
		private static byte PT_String = 32;                 //                : String
		private static byte CT_Scalar = 0;                  // collection type: none (no container)
		private static byte CT_Sequence = 1;                //                : sequence

		/// <summary>
		/// Each handler must bring a distinct CLR type and a distinct id, because add uses
		/// Dictionary.Add, which throws ArgumentException on a duplicate key.
		/// </summary>
		protected internal AnyIO()
		{
			add(new BoolIO());
			add(new BoolSeqIO());
			add(new ByteIO());
			add(new ByteSeqIO());
			add(new ShortIO());
			add(new ShortSeqIO());
			add(new IntIO());
			add(new IntSeqIO());
			add(new LongIO());
			add(new LongSeqIO());
			add(new FloatIO());
			add(new FloatSeqIO());
			add(new DoubleIO());
			add(new DoubleSeqIO());
			add(new StringIO());
			add(new StringSeqIO());
			add(new AnySeqIO());
		}

		protected internal void put(System.Object obj, PacketInserter pi)
		{
			// Lookup uses the exact runtime type, so an int[] finds IntSeqIO but a List<int> finds
			// nothing and throws. A null obj throws NullReferenceException here, before any
			// lookup.
			System.Type clazz = obj.GetType();
			IAnyIO anyIO = null;
			m_mapClazz2AnyIO.TryGetValue(clazz, out anyIO);
			
			if (anyIO == null)
				throw new System.NotSupportedException("AnyIO.put: unsuported type '" + clazz + "'");
			
			// The id goes first so the reader can choose the handler before it touches the
			// payload.
			pi.put(anyIO.getBinTypeId());
			anyIO.put(obj, pi);
		}
		
		protected internal object get(PacketExtractor pe)
		{
			// Reads the id byte that put wrote first. An id with no registered handler throws
			// NotSupportedException, and no payload is read.
			byte binTypeId = 0;
			pe.extractByte(0, ref binTypeId);
			
			IAnyIO anyIO = null;
			m_mapPT2AnyIO.TryGetValue(binTypeId, out anyIO);

			if (anyIO == null)
				throw new System.NotSupportedException("AnyIO.put: unsuported type '" + binTypeId + "'");
			
			return anyIO.get(pe);
		}
		
		/// <summary>
		/// Both tables are filled from the handler's own getEnclosedType and getBinTypeId, which
		/// keeps the two directions consistent.
		/// </summary>
		protected internal void add(IAnyIO anyIO)
		{
			m_mapClazz2AnyIO.Add(anyIO.getEnclosedType(), anyIO);
			m_mapPT2AnyIO.Add(anyIO.getBinTypeId(), anyIO);
		}
		

		/// <summary>
		/// Scalar handlers share one pattern. put unboxes obj with a cast that succeeds because
		/// AnyIO.put chose the handler by obj's exact type. get seeds a local so that it is
		/// definitely assigned before being passed by ref.
		/// </summary>
		private class BoolIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Boolean);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Bool);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((System.Boolean)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				bool val = false;
				pe.extractBool(0, ref val);
				return val;
			}
		}
		
		/// <summary>
		/// Sequence handlers return scalar id + 1, here 4 + 1 = 5, and delegate to putSequence and
		/// getSequence. The empty array is only the initial value that the ref argument needs.
		/// </summary>
		private class BoolSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Boolean[]);
			}
			
			public byte getBinTypeId()
			{
				// The cast is required because C# adds two bytes as int.
				return (byte) (AnyIO.PT_Bool + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((System.Boolean[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				bool[] val = new bool[0];
				pe.getSequence(ref val);
				return val;
			}
		}
		
		private class ByteIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Byte);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Byte);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((byte)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				byte val = 0;
				pe.extractByte(0, ref val);
				return val;
			}
		}
		
		/// <summary>
		/// byte[] is id 8 + 1 = 9, distinct from the scalar byte id 8.
		/// </summary>
		private class ByteSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Byte[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Byte + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((byte[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				byte[] val = new byte[0];
				pe.getSequence(ref val);
				return val;
			}
		}
		
		private class ShortIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Int16);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Short);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((short)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				System.Int16 val = 0;
				pe.extractShort(0, ref val);
				return val;
			}
		}
		
		private class ShortSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Int16[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Short + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((short[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				short[] val = new short[0];
				pe.getSequence(ref val);
				return val;
			}
		}

		/// <summary>
		/// int is id 16, and its sequence handler below uses 17.
		/// </summary>
		private class IntIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Int32);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Int);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((int)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				int val = 0;
				pe.extractInt(0, ref val);
				return val;
			}
		}
		
		private class IntSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Int32[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Int + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((int[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				int[] val = new int[0];
				pe.getSequence(ref val);
				return val;
			}
		}
		
		/// <summary>
		/// long is id 20, and long[] is 21.
		/// </summary>
		private class LongIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Int64);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Long);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((long)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				long val = 0;
				pe.extractLong(0, ref val);
				return val;
			}
		}
		
		private class LongSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Int64[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Long + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((long[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				long[] val = new long[0];
				pe.getSequence(ref val);
				return val;
			}
		}

		/// <summary>
		/// float is id 24, and float[] is 25.
		/// </summary>
		private class FloatIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Single);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Float);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((float)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				float val = 0;
				pe.extractFloat(0, ref val);
				return val;
			}
		}
		
		private class FloatSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Single[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Float + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((float[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				float[] val = new float[0];
				pe.getSequence(ref val);
				return val;
			}
		}
		
		/// <summary>
		/// double is id 28, and double[] is 29.
		/// </summary>
		private class DoubleIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Double);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_Double);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((double)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				double val = 0;
				pe.extractDouble(0, ref val);
				return val;
			}
		}
		
		private class DoubleSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Double[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Double + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((double[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				double[] val = new double[0];
				pe.getSequence(ref val);
				return val;
			}
		}

		/// <summary>
		/// string is id 32, the highest scalar id, and string[] is 33.
		/// </summary>
		private class StringIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.String);
			}
			
			public byte getBinTypeId()
			{
				return (AnyIO.PT_String);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.put((System.String)obj);
			}
			
			public object get(PacketExtractor pe)
			{
				string val = "";
				pe.extractString(0, ref val);
				return val;
			}
		}

		private class StringSeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.String[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_String + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putSequence((System.String[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				string[] val = new string[0];;
				pe.getSequence(ref val);
				return val;
			}
		}
		
		/// <summary>
		/// Handles object[] under id 1, the only registered id built on PT_Any. Element encoding is
		/// left to putAnySequence and extractAnySequence. get takes the array as a return value, so
		/// it needs no ref seed.
		/// </summary>
		private class AnySeqIO: IAnyIO
		{
			public System.Type getEnclosedType()
			{
				return typeof(System.Object[]);
			}
			
			public byte getBinTypeId()
			{
				return (byte) (AnyIO.PT_Any + AnyIO.CT_Sequence);
			}
			
			public void  put(System.Object obj, PacketInserter pi)
			{
				pi.putAnySequence((System.Object[])obj);
			}
			
			public object get(PacketExtractor pe)
			{
				object[] val = pe.extractAnySequence();
				return val;
			}
		}
	}
}
