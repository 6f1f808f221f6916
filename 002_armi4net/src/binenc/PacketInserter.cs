/*
 * Writes typed values into an outgoing packet body held as a list of ByteBuffers, using the same
 * layout the extractor reads. Each put writes into m_CurrentBuffer. When a value does not fit, its
 * bytes come from BitConverter or UTF-8 encoding and putBytes spills them across fresh buffers.
 * addNewBuffer takes those buffers from the pool and also appends them to the list passed in.
 * Strings and sequences are prefixed with their length as an 8-byte long. m_CurrentBuffer stays
 * null until addNewBuffer first runs, so that call has to come before any put.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;

#pragma warning disable 1591

namespace armi4net.binenc
{
    internal class PacketInserter : IPacketInserter
    {
        private static readonly ILog logger = LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Packet m_Packet;
        private ICore m_Core;
        private ByteBufferPool m_ByteBufferPool;
        /// <summary>
        /// List supplied by the caller; every buffer opened here is appended to it in write order.
        /// </summary>
        private List<ByteBuffer> m_ByteBufferList;
        private ByteBuffer m_CurrentBuffer;
        private AnyIO m_AnyIO;
        const int sizeOfShort = sizeof(short);
        const int sizeOfInt = sizeof(int);
        const int sizeOfLong = sizeof(long);
        const int sizeOfFloat = sizeof(float);
        const int sizeOfDouble = sizeof(double);

        internal PacketInserter(Packet packet, ICore theCore, AnyIO anyIO,
            ByteBufferPool byteBufferPool, List<ByteBuffer> byteBufferList)
        {
            m_Packet = packet;
            m_Core = theCore;
            m_AnyIO = anyIO;
            m_ByteBufferPool = byteBufferPool;
            m_ByteBufferList = byteBufferList;
        }
        #region IPacketInserter Members

        public IPacket getPacket()
        {
            return m_Packet;
        }
        public void enterScope(string[] strFieldNameScope)
        {
        }
        public void leaveScope()
        {
        }

        public void insertString(int id, string strVal)
        {
            put(strVal);
        }
        /// <summary>
        /// The prefix is the UTF-8 byte count, which can exceed the character count: "é" is one
        /// char but two bytes. If the bytes fit, they are encoded straight into the current
        /// buffer's array; otherwise the encoded array is spilled across buffers by putBytes. A
        /// null string makes GetByteCount throw ArgumentNullException before anything is written.
        /// </summary>
        protected internal void put(String strVal)
        {
            int len = Encoding.UTF8.GetByteCount(strVal);
            putLength(len);
            if (m_CurrentBuffer.Remaining >= len)
            {
                Encoding.UTF8.GetBytes(strVal, 0, strVal.Length,
                    m_CurrentBuffer.Array, m_CurrentBuffer.Position);
                m_CurrentBuffer.Position += len;
            }
            else
            {
                byte[] buffer = Encoding.UTF8.GetBytes(strVal);
                putBytes(buffer);
            }
        }
        public void insertBool(int id, bool val)
        {
            put(val);
        }
        protected internal void put(bool val)
        {
            // true becomes 1 and false becomes 0, matching the extractor's byte == 1 test.
            put((byte)(val ? 1 : 0));
        }
        public void insertByte(int id, byte val)
        {
            put(val);
        }
        protected internal void put(byte val)
        {
            // A single byte never splits; only a full buffer forces a new one.
            if (!m_CurrentBuffer.HasRemaining)
                addNewBuffer();
            m_CurrentBuffer.put(val);
        }
        public void insertShort(int id, short val)
        {
            put(val);
        }
        protected internal void put(short val)
        {
            // Writes in place when the 2 bytes fit. Otherwise the bytes from BitConverter are
            // spread over the current buffer and the ones after it.
            if (m_CurrentBuffer.Remaining >= sizeOfShort)
                m_CurrentBuffer.putShort(val);
            else
            {
                byte[] bytes = BitConverter.GetBytes(val);
                putBytes(bytes);
            }
        }
        public void insertInt(int id, int val)
        {
            put(val);
        }

        protected internal void put(int val)
        {
            // Same split-write pattern as put(short), with 4 bytes.
            if (m_CurrentBuffer.Remaining >= sizeOfInt)
                m_CurrentBuffer.putInt(val);
            else
            {
                byte[] bytes = BitConverter.GetBytes(val);
                putBytes(bytes);
            }
        }
        public void insertLong(int id, long val)
        {
            put(val);
        }
        protected internal void put(long val)
        {
            // Same split-write pattern, with 8 bytes.
            if (m_CurrentBuffer.Remaining >= sizeOfLong)
                m_CurrentBuffer.putLong(val);
            else
            {
                byte[] bytes = BitConverter.GetBytes(val);
                putBytes(bytes);
            }
        }
        public void insertFloat(int id, float val)
        {
            put(val);
        }

        protected internal void put(float val)
        {
            if (m_CurrentBuffer.Remaining >= sizeOfFloat)
                m_CurrentBuffer.putFloat(val);
            else
            {
                byte[] bytes = BitConverter.GetBytes(val);
                putBytes(bytes);
            }
        }
        public void insertDouble(int id, double val)
        {
            put(val);
        }
        protected internal void put(double val)
        {
            // Same split-write pattern, with 8 bytes.
            if (m_CurrentBuffer.Remaining >= sizeOfDouble)
                m_CurrentBuffer.putDouble(val);
            else
            {
                byte[] bytes = BitConverter.GetBytes(val);
                putBytes(bytes);
            }
        }

        public void insertAny(int id, object val)
        {
            putAny(val);
        }
        protected internal void putAny(object val)
        {
            m_AnyIO.put(val, this);
        }
        public void insertRecord(int id, IRecord val)
        {
            if (val == null)
                throw new NullReferenceException("Record reference was null");
            val.insertSelf(this);
        }
        /// <summary>
        /// A null reference is written as 0, so an object whose local id is still 0 is rejected,
        /// because 0 could not be told apart from null. Either way, the wire form is a 4-byte int.
        /// </summary>
        public void insertObject<T>(int id, T val) where T : IObject
        {
            if (val == null)
            {
                insertInt(id, 0);
                return;
            }
            int retval = val.getLocalObjectId();
            if (retval == 0)
                throw new InvalidUseException("(skeleton) object has not been activated"
                    + " prior to inserting into the packet");
            insertInt(id, retval);
        }
        /// <summary>
        /// Writes the count prefix, then each string with its own byte-length prefix, the layout
        /// extractStringSequence expects.
        /// </summary>
        public void insertStringSequence(int id, string[] val)
        {
            putLength(val.Length);
            for (int i = 0; i < val.Length; i++)
                put(val[i]);
        }
        protected internal void putAnySequence(Object[] val)
        {
            putLength(val.Length);
            for (long i = 0; i < val.Length; i++)
                putAny(val[i]);
        }
        /// <summary>
        /// Primitive arrays only. The prefix is the element count, while the copy loop works in
        /// bytes from Buffer.ByteLength. A long[3] writes prefix 3 and then 24 bytes, split across
        /// buffers at whatever byte the current one fills up.
        /// </summary>
        protected internal void putSequence<T>(T[] val)
        {
            putLength(val.Length);
            int valIndex = 0;
            int lenBytes = Buffer.ByteLength(val);
            while (lenBytes > 0)
            {
                if (!m_CurrentBuffer.HasRemaining)
                    addNewBuffer();
                int lenHere = m_CurrentBuffer.Remaining;
                if (lenHere > lenBytes)
                    lenHere = lenBytes;
                Buffer.BlockCopy(val, valIndex, m_CurrentBuffer.Array,
                    m_CurrentBuffer.Position, lenHere);
                m_CurrentBuffer.Position += lenHere;
                valIndex += lenHere;
                lenBytes -= lenHere;
            }
        }
        /// <summary>
        /// Packs each bool into a 0 or 1 byte, so the sequence goes through the byte path.
        /// </summary>
        public void insertBoolSequence(int id, bool[] val)
        {
            byte[] arrayBytes = new byte[val.Length];

            for (int i = 0; i < val.Length; i++)
                arrayBytes[i] = (byte)(val[i] ? 1 : 0);
            putSequence(arrayBytes);
        }
        public void insertByteSequence(int id, byte[] val)
        {
            putSequence(val);
        }
        public void insertShortSequence(int id, short[] val)
        {
            putSequence(val);
        }
        public void insertIntSequence(int id, int[] val)
        {
            putSequence(val);
        }
        public void insertLongSequence(int id, long[] val)
        {
            putSequence(val);
        }
        public void insertFloatSequence(int id, float[] val)
        {
            putSequence(val);
        }
        public void insertDoubleSequence(int id, double[] val)
        {
            putSequence(val);
        }

        public void insertAnySequence(int id, Object[] val)
        {
            putAnySequence(val);
        }
        /// <summary>
        /// Writes the count prefix, then each record's fields in the order its insertSelf writes
        /// them.
        /// </summary>
        public void insertRecordSequence<T>(int id, IList<T> aRecordList) where T: IRecord
        {
            putLength(aRecordList.Count);
            for (int i = 0; i < aRecordList.Count; i++)
                aRecordList[i].insertSelf(this);
        }
        #endregion
        #region functions for accessing internal and for packet navigation
        /// <summary>
        /// Takes a buffer from the pool, makes it current and appends it to the list, so list order
        /// is write order.
        /// </summary>
        internal void addNewBuffer()
        {
            m_CurrentBuffer = m_ByteBufferPool.allocAppendOne();
            m_ByteBufferList.Add(m_CurrentBuffer);
        }
        private void putBytes(byte[] arrayBytes)
        {
            putBytes(arrayBytes, arrayBytes.Length);
        }
        /// <summary>
        /// Copies length bytes in chunks no larger than the current buffer's room, opening a new
        /// buffer whenever the current one is full. Example: 8 bytes with 3 left go as a chunk of
        /// 3, then 5 in the new buffer if it holds at least 5.
        /// </summary>
        private void putBytes(byte[] arrayBytes, int length)
        {
            int numberOfBytesPut = 0;
            while (numberOfBytesPut < length)
            {
                if (!m_CurrentBuffer.HasRemaining)
                    addNewBuffer();
                int numberOfBytesLefttoPut = length - numberOfBytesPut;
                if (numberOfBytesLefttoPut > m_CurrentBuffer.Remaining)
                    numberOfBytesLefttoPut = m_CurrentBuffer.Remaining;
                m_CurrentBuffer.put(arrayBytes, numberOfBytesPut, numberOfBytesLefttoPut);
                numberOfBytesPut += numberOfBytesLefttoPut;
            }
        }
        /// <summary>
        /// Every length goes out as an 8-byte long with id -1, which is what extractLength reads
        /// back.
        /// </summary>
        private void putLength(long length)
        {
            insertLong(-1, length);
        }
        #endregion
    }
}
