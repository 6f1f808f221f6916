/*
 * Reads typed values back out of a received packet whose body is spread over a list of
 * ByteBuffers. initBuffers must run first: it points the cursor at buffer 0. Every extract method
 * then reads from m_CurrentBuffer and moves on through nextBuffer when that buffer runs dry.
 * Fixed-size values are read in place when they fit; otherwise their bytes are gathered across
 * buffers into an 8-byte scratch buffer and decoded there. Strings and sequences start with an
 * 8-byte length, and extractCount checks it against the bytes left in all buffers before anything
 * is allocated. Any-typed values go to AnyIO and object references to the core.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;

#pragma warning disable 1591

namespace armi4net.binenc
{
    internal class PacketExtractor : IPacketExtractor
    {
        private static readonly ILog logger = LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Packet m_Packet;
        private ICore m_Core;
        /// <summary>
        /// Body buffers in wire order, read front to back; each buffer's Position marks how far it
        /// has been consumed.
        /// </summary>
        private List<ByteBuffer> m_ByteBufferList;
        /// <summary>
        /// Index of m_CurrentBuffer within m_ByteBufferList; -1 until initBuffers runs.
        /// </summary>
        private int m_nCurrentBuffer;
        private ByteBuffer m_CurrentBuffer;
        private ByteBuffer m_TempBuffer;
        private AnyIO m_AnyIO;

        internal PacketExtractor(Packet packet, ICore theCore, AnyIO anyIO)
        {
            m_Packet = packet;
            m_Core = theCore;
            m_AnyIO = anyIO;
            m_nCurrentBuffer = -1;
            m_CurrentBuffer = null;
            // Eight bytes covers the widest fixed-size values, long and double, so one scratch
            // buffer serves every split read.
            m_TempBuffer = new ByteBuffer(8);
        }
        #region IPacketExtractor Members

        public IPacket Packet
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Does nothing, so scope calls made by records consume no bytes.
        /// </summary>
        public void enterScope(String[] strFieldNameScope)
        {
        }
        public void leaveScope()
        {
        }
        /// <summary>
        /// The length prefix counts UTF-8 bytes, not characters, and extractCount(1) bounds it by
        /// one byte per unit left. When the whole string sits in the current buffer, it is decoded
        /// straight from that buffer's array. Otherwise a buffer of lenBytes is first filled across
        /// buffer boundaries. A length of 0 takes the first branch and yields an empty string, even
        /// when the current buffer is exhausted.
        /// </summary>
        public void extractString(int id, ref string strVal)
        {
            int lenBytes = extractCount(1);
            if (m_CurrentBuffer.Remaining >= lenBytes)
            {
                strVal = Encoding.UTF8.GetString(m_CurrentBuffer.Array,
                    m_CurrentBuffer.Position, lenBytes);
                m_CurrentBuffer.Position += lenBytes;
            }
            else
            {
                ByteBuffer bb = new ByteBuffer(lenBytes);
                extractBytes(bb, lenBytes);
                strVal = Encoding.UTF8.GetString(bb.Array);
            }
        }
        public void extractBool(int id, ref bool val)
        {
            // A single byte never splits, so an exhausted buffer is the only case that needs a
            // move to the next one.
            if (!m_CurrentBuffer.HasRemaining)
                nextBuffer();
            byte temp = 0;
            m_CurrentBuffer.getByte(ref temp);
            // Only a byte of 1 reads as true; 0 and every other value read as false.
            val = (temp == 1);
        }
        public void extractByte(int id, ref byte val)
        {
            if (!m_CurrentBuffer.HasRemaining)
                nextBuffer();
            m_CurrentBuffer.getByte(ref val);
        }
        public void extractShort(int id, ref short val)
        {
            // The value is read in place when both bytes are in this buffer. With only 1 byte left
            // at the end of a buffer, the 2 bytes are gathered across the boundary into the
            // scratch buffer, which is cleared first so an earlier read leaves nothing behind.
            if (m_CurrentBuffer.Remaining >= sizeof(short))
                m_CurrentBuffer.getShort(ref val);
            else
            {
                m_TempBuffer.Clear();
                extractBytes(m_TempBuffer, sizeof(short));
                m_TempBuffer.getShort(ref val);
            }
        }
        public void extractInt(int id, ref int val)
        {
            // Same split-read pattern as extractShort, with 4 bytes.
            if (m_CurrentBuffer.Remaining >= sizeof(int))
                m_CurrentBuffer.getInt(ref val);
            else
            {
                m_TempBuffer.Clear();
                extractBytes(m_TempBuffer, sizeof(int));
                m_TempBuffer.getInt(ref val);
            }
        }
        public void extractLong(int id, ref long val)
        {
            // Same split-read pattern, with 8 bytes, the full size of the scratch buffer.
            if (m_CurrentBuffer.Remaining >= sizeof(long))
                m_CurrentBuffer.getLong(ref val);
            else
            {
                m_TempBuffer.Clear();
                extractBytes(m_TempBuffer, sizeof(long));
                m_TempBuffer.getLong(ref val);
            }
        }
        public void extractFloat(int id, ref float val)
        {
            if (m_CurrentBuffer.Remaining >= sizeof(float))
                m_CurrentBuffer.getFloat(ref val);
            else
            {
                m_TempBuffer.Clear();
                extractBytes(m_TempBuffer, sizeof(float));
                m_TempBuffer.getFloat(ref val);
            }
        }
        public void extractDouble(int id, ref double val)
        {
            if (m_CurrentBuffer.Remaining >= sizeof(double))
                m_CurrentBuffer.getDouble(ref val);
            else
            {
                m_TempBuffer.Clear();
                extractBytes(m_TempBuffer, sizeof(double));
                m_TempBuffer.getDouble(ref val);
            }
        }

        private Object getAny()
        {
            return m_AnyIO.get(this);
        }

        public void extractAny(int id, ref object val)
        {
            val = getAny();
        }
        /// <summary>
        /// An existing instance is filled in place; a new T is created only when val is null.
        /// </summary>
        public void extractRecord<T>(int id, ref T val)
            where T : IRecord, new()
        {
            if (val == null)
                val = new T();
            val.extractSelf(this);
        }
        /// <summary>
        /// Reading the reference and turning it into a stub are left to the core, which gets this
        /// extractor and the id.
        /// </summary>
        public void extractObject<T>(int id, ref T val)
            where T : IObject
        {
            m_Core.extractStub<T>(this, id, ref val);
        }
        /// <summary>
        /// Each string costs at least its own 8-byte length prefix, so sizeof(long) serves as the
        /// element size. This lets extractCount reject counts the remaining bytes could not hold:
        /// with 40 bytes left, at most 5 strings pass.
        /// </summary>
        public void extractStringSequence(int id, ref string[] val)
        {
            int arrayLen = extractCount(sizeof(long));
            val = new string[arrayLen];
            for (int i = 0; i < arrayLen; i++)
                extractString(0, ref val[i]);
        }

        /// <summary>
        /// Works only for arrays of primitive types, because Buffer.ByteLength and Buffer.BlockCopy
        /// accept nothing else. The element size comes from a one-element array, for example 4 for
        /// int, and the count prefix is checked against it. The bytes are then block-copied buffer
        /// by buffer, so an element split across two buffers is rebuilt byte for byte.
        /// </summary>
        protected internal void getSequence<T>(ref T[] val)
        {
            int lenBytes;
            int lenArray = extractCount(Buffer.ByteLength(new T[1]));
            val = new T[lenArray];
            // valIndex is a byte offset into val, not an element index, because BlockCopy
            // addresses bytes. For int[3], lenBytes is 12; with 5 bytes left in the current
            // buffer, the first pass copies 5 and the next buffer supplies the other 7.
            int valIndex = 0;
            lenBytes = Buffer.ByteLength(val);
            while (lenBytes > 0)
            {
                if (!m_CurrentBuffer.HasRemaining)
                    nextBuffer();
                int lenHere = m_CurrentBuffer.Remaining;
                if (lenHere > lenBytes)
                    lenHere = lenBytes;
                Buffer.BlockCopy(m_CurrentBuffer.Array,
                    m_CurrentBuffer.Position, val, valIndex, lenHere);
                m_CurrentBuffer.Position += lenHere;
                valIndex += lenHere;
                lenBytes -= lenHere;
            }
        }
        /// <summary>
        /// Booleans travel as one byte each, so the sequence is read as bytes and mapped with the
        /// same byte == 1 rule as extractBool.
        /// </summary>
        public void extractBoolSequence(int id, ref bool[] val)
        {
            byte[] arrayBytes = null;
            getSequence(ref arrayBytes);
            val = new bool[arrayBytes.Length];
            for (int i = 0; i < val.Length; i++)
                val[i] = (arrayBytes[i] == 1);
        }
        public void extractByteSequence(int id, ref byte[] val)
        {
            getSequence(ref val);
        }
        public void extractShortSequence(int id, ref short[] val)
        {
            getSequence(ref val);
        }
        public void extractIntSequence(int id, ref int[] val)
        {
            getSequence(ref val);
        }
        public void extractLongSequence(int id, ref long[] val)
        {
            getSequence(ref val);
        }
        public void extractFloatSequence(int id, ref float[] val)
        {
            getSequence(ref val);
        }
        public void extractDoubleSequence(int id, ref double[] val)
        {
            getSequence(ref val);
        }
        /// <summary>
        /// Each element is read by AnyIO with this extractor, so nested any values keep advancing
        /// the same cursor. extractCount(1) bounds the count by one byte per element.
        /// </summary>
        internal protected Object[] extractAnySequence()
        {
            long arrayLen = extractCount(1);
            Object[] val = new Object[arrayLen];
            for (long i = 0; i < arrayLen; i++)
                val[i] = getAny();
            return val;
        }
        public void extractAnySequence(int id, ref Object[] val)
        {
            val = extractAnySequence();
        }
        /// <summary>
        /// Records are appended to the list passed in, so an existing list keeps its earlier
        /// entries.
        /// </summary>
        public void extractRecordSequence<T>(int id, ref IList<T> aRecordList)
            where T : IRecord, new()
        {
            int arrayLen = (int)extractLength();
            if (aRecordList == null)
                aRecordList = new List<T>();
            for (int i = 0; i < arrayLen; i++)
            {
                T rec = new T();
                rec.extractSelf(this);
                aRecordList.Add(rec);
            }
        }
        #endregion
        #region internal function of PacketExtractor
        /// <summary>
        /// Must run before any extract call, because it is what sets m_CurrentBuffer and the buffer
        /// index. An empty list makes the indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public void initBuffers(List<ByteBuffer> byteBufferList)
        {
            m_ByteBufferList = byteBufferList;
            m_nCurrentBuffer = 0;
            m_CurrentBuffer = m_ByteBufferList[0];
        }
        #endregion

        #region methods and data structures for packet navigation
        /// <summary>
        /// Moving past the last buffer means the packet held fewer bytes than the reader asked for;
        /// this is reported as InvalidUseException.
        /// </summary>
        private void nextBuffer()
        {
            m_nCurrentBuffer++;
            if (m_nCurrentBuffer >= m_ByteBufferList.Count)
                throw new InvalidUseException("BufferUnderflow");
            m_CurrentBuffer = m_ByteBufferList[m_nCurrentBuffer];
        }
        private long extractLength()
        {
            long lLength = 0;
            extractLong(-1, ref lLength);
            return lLength;
        }
        /// <summary>
        /// Rejects negative counts, and counts whose elements could not fit in the bytes left at
        /// elementSize bytes each. This happens before the caller allocates an array of that size.
        /// Example: with 20 bytes left and elementSize 8, at most 2 are allowed, so a count of 3
        /// throws.
        /// </summary>
        private int extractCount(long elementSize)
        {
            long count = extractLength();
            if (count < 0 || count > remainingBytes() / elementSize)
                throw new InvalidUseException("BufferUnderflow");
            return (int)count;
        }
        /// <summary>
        /// Adds the unread part of the current buffer to the Remaining of every later buffer.
        /// </summary>
        private long remainingBytes()
        {
            long n = m_CurrentBuffer.Remaining;
            for (int i = m_nCurrentBuffer + 1; i < m_ByteBufferList.Count; i++)
                n += m_ByteBufferList[i].Remaining;
            return n;
        }
        /// <summary>
        /// Copies size bytes into b's backing array from index 0, crossing into later buffers as
        /// needed. It then sets Position to size and flips b, so the following get reads exactly
        /// those bytes from the front. b's array must hold at least size bytes.
        /// </summary>
        private void extractBytes(ByteBuffer b, int size)
        {
            byte[] bytes = b.Array;
            int buffByteIndex = 0;
            int numberOfBytesLeftToCopy = size;
            int lenHere;

            while (numberOfBytesLeftToCopy > 0)
            {
                if (!m_CurrentBuffer.HasRemaining)
                    nextBuffer();
                lenHere = m_CurrentBuffer.Remaining;
                if (numberOfBytesLeftToCopy < lenHere)
                    lenHere = numberOfBytesLeftToCopy;
                m_CurrentBuffer.get(bytes, buffByteIndex, lenHere);
                buffByteIndex += lenHere;
                numberOfBytesLeftToCopy -= lenHere;
            }
            b.Position = size;
            b.Flip();
        }
        #endregion
    }
}
