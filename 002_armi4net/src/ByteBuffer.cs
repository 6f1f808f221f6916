using System;

namespace armi4net
{
    ///<summary>
    /// a byte buffer, implementation is not thread save
    /// Class mapped from Java!
    ///</summary>
    public class ByteBuffer
    {
        public const int SIZEOF_BYTE = 1;
        public const int SIZEOF_INT = 4;

        /// <summary>
        /// Invariant kept by the setters: 0 &lt;= position &lt;= limit &lt;= buf.Length. The
        /// array-taking constructors do not check it, so callers must pass consistent values.
        /// </summary>
        private byte[] buf;
        private int position;
        private int limit;

        /// <summary>
        /// initialize and allocate the buffer
        /// </summary>
        /// <param name="size"></param>
        public ByteBuffer(int size)
        {
            buf = new byte[size];
            position = 0;
            limit = buf.Length;
        }

        /// <summary>
        /// initialize this buffer with a real buffer
        /// </summary>
        /// <param name="_buf">exiting buffer</param>
        public ByteBuffer(byte[] _buf)
        {
            // The array is shared, not copied; writes through this buffer are visible to the
            // caller's array and vice versa.
            buf = _buf;
            position = 0;
            limit = buf.Length;
        }

        /// <summary>
        /// initialize this buffer with a real buffer
        /// </summary>
        /// <param name="_position">new position</param>
        public ByteBuffer(byte[] _buf, int _position)
        {
            buf = _buf;
            position = _position;
            limit = buf.Length;
        }

        /// <summary>
        /// initialize this buffer with a real buffer
        /// </summary>
        /// <param name="_buf">existing buffer</param>
        /// <param name="_position">new position</param>
        /// <param name="_limit">new limit</param>
        public ByteBuffer(byte[] _buf, int _position, int _limit)
        {
            buf = _buf;
            position = _position;
            limit = _limit;
        }

        /// <summary>
        /// gets the underlaying byte[]
        /// </summary>
        public byte[] Array
        {
            get { return buf; }
        }

        /// <summary>
        /// gets or sets the position
        /// </summary>
        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                // Position may equal limit, which means nothing remains; it may never pass limit.
                if (value > limit || value < 0)
                {
                    throw new InvalidUseException("position out of bounds");
                }
                position = value;
            }
        }

        /// <summary>
        /// gets or sets the limit
        /// </summary>
        public int Limit
        {
            get
            {
                return limit;
            }
            set
            {
                if (value > Capacity || value < 0)
                {
                    throw new InvalidUseException("limit out of bounds");
                }
                limit = value;
                // Shrinking the limit below the position pulls the position back so Remaining
                // never goes negative.
                if (position > limit)
                {
                    position = limit;
                }
            }
        }

        /// <summary>
        /// gets the remaining of allocated but unfilled buffer (Limit - Position)
        /// </summary>
        public int Remaining
        {
            get
            {
                return limit - position;
            }
        }

        /// <summary>
        /// gets a boolean indicating if there is unfilled space in the buffer (Position &lt; Limit)
        /// </summary>
        public bool HasRemaining
        {
            get
            {
                return position < limit;
            }
        }

        /// <summary>
        /// gets the capacity (allocated size) of the underlaying byte[]
        /// </summary>
        public int Capacity
        {
            get
            {
                return buf.Length;
            }
        }

        /// <summary>
        /// clears the Position to 0 and Limit to Capacity
        /// </summary>
        public void Clear()
        {
            position = 0;
            limit = Capacity;
        }

        /// <summary>
        /// Flips this buffer.  The limit is set to the current position and then
        /// the position is set to 0.
        /// </summary>
        public void Flip()
        {
            // Used between writing and reading: after writing 10 bytes, flip gives position 0 and
            // limit 10, so exactly those 10 bytes can be read.
            limit = position;
            position = 0;
        }

        /// <summary>
        /// reads a byte from the buffer
        /// </summary>
        /// <returns>byte</returns>
        public byte get()
        {
            if (position >= limit)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            int i = (position);
            position++;
            return (buf[i]);
        }

        public void get(byte[] dst, int offset, int length)
        {
            checkBounds(offset, length, dst.Length);
            // Checked before copying so a short buffer throws without moving the position or
            // filling part of dst.
            if (length > Remaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            int end = offset + length;
            for (int i = offset; i < end; i++)
            {
                dst[i] = buf[position++];
            }
        }

        public void get(byte[] dst)
        {
            get(dst, 0, dst.Length);
        }

        public void put(byte b)
        {
            if (position >= limit)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            buf[position] = b;
            position++;
        }

        public void put(byte[] src, int offset, int length)
        {
            checkBounds(offset, length, src.Length);
            // Checked up front so an overflow leaves this buffer's position unchanged.
            if (length > Remaining)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            int end = offset + length;
            for (int i = offset; i < end; i++)
            {
                buf[position] = src[i];
                position++;
            }
        }

        public void put(byte[] src)
        {
            put(src, 0, src.Length);
        }

        public void put(ByteBuffer src)
        {
            // Copies all of src from its position to its limit, then advances src by the same
            // amount so both buffers end up consumed or filled consistently.
            put(src.Array, src.position, src.Remaining);
            src.Position += src.Remaining;
        }

        private static void checkBounds(int off, int len, int size)
        {
            // Any negative operand sets the sign bit of the OR. Example: off 4, len 8, size 10
            // gives size-(off+len) = -2, so it throws. An int overflow in off+len also turns
            // negative and is caught.
            if ((off | len | (off + len) | (size - (off + len))) < 0)
            {
                throw new InvalidUseException("IndexOutOfBounds");
            }
        }

        public void getByte(ref byte val)
        {
            if (!HasRemaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            val = buf[position];
            position += 1;
        }

        public void getShort(ref short val)
        {
            if (2 > Remaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            // BitConverter uses the machine's byte order, so packets are only read correctly by a
            // peer using the same endianness.
            val = BitConverter.ToInt16(buf, position);
            position += 2;
        }

        public void getInt(ref int val)
        {
            if (4 > Remaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            val = BitConverter.ToInt32(buf, position);
            position += 4;
        }

        public void getLong(ref long val)
        {
            if (8 > Remaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            val = BitConverter.ToInt64(buf, position);
            position += 8;
        }

        public void getFloat(ref float val)
        {
            if (4 > Remaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            val = BitConverter.ToSingle(buf, position);
            position += 4;
        }

        public void getDouble(ref double val)
        {
            if (8 > Remaining)
            {
                throw new InvalidUseException("BufferUnderflow");
            }
            val = BitConverter.ToDouble(buf, position);
            position += 8;
        }

        public void putShort(Int16 val)
        {
            if (2 > Remaining)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            // GetBytes allocates a temporary array each call; the check above keeps the put from
            // failing part way.
            put(BitConverter.GetBytes(val));
        }

        public void putInt(Int32 val)
        {
            if (4 > Remaining)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            put(BitConverter.GetBytes(val));
        }

        public void putLong(Int64 val)
        {
            if (8 > Remaining)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            put(BitConverter.GetBytes(val));
        }

        public void putFloat(float val)
        {
            if (4 > Remaining)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            put(BitConverter.GetBytes(val));
        }

        public void putDouble(double val)
        {
            if (8 > Remaining)
            {
                throw new InvalidUseException("BufferOverflow");
            }
            put(BitConverter.GetBytes(val));
        }
    }
}
