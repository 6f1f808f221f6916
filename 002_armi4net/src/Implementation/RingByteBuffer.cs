namespace armi4net.Implementation {

  /// <summary>
  /// a ring buffer based on a <code>ByteBuffer</code>
  /// it can handle sizes up to 2^31 bytes.
  /// </summary>
  internal class RingByteBuffer {

    /// <summary>classname for logging purposes</summary>
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>the size of the buffer array (direct or non direct)</summary>
    private readonly int m_BufferSize;
    /// <summary>the data byte buffer </summary>
    private readonly byte[] m_Buffer;

    /// <summary>
    /// points to next the next free byte (in m_Buffer) from which to read in a subsequent 'read' operation
    /// the data being read in is written to the ByteBuffer
    /// </summary>
    private readonly ByteBuffer m_Read;
    /// <summary>
    /// points to the next valid data byte (in m_Buffer) from which to write in a subsequent 'write' operation
    /// the data being written to is read from the ByteBuffer
    /// </summary>
    private readonly ByteBuffer m_Write;

    /// <summary>how many valid data bytes there are in the buffer available for reading</summary>
    private int m_ReadAvailable;
    /// <summary>how many free bytes there are in the buffer for writing</summary>
    private int m_WriteAvailable;

    /// <summary>
    /// constructs a <code>RingByteBuffer</code> using an array of bytes
    /// </summary>
    /// <param name="bufferSize"> size of the buffer in bytes </param>
    internal RingByteBuffer(int bufferSize) {
      // Two views share one array: m_Write is where incoming data is stored, m_Read is where
      // outgoing data is taken. m_ReadAvailable plus m_WriteAvailable always equals bufferSize.
      m_BufferSize = bufferSize;      
      m_Buffer = new byte[m_BufferSize];
      m_Read = new ByteBuffer(m_Buffer);
      m_Write = new ByteBuffer(m_Buffer);
      // The read view starts empty; its limit grows only as writes add data.
      m_Read.Limit = 0;
      m_ReadAvailable = 0;
      m_WriteAvailable = m_BufferSize;
    }

    // PHASE ONE: IO to IXXXBytePump
    /// <summary>
    /// read data in the <code>RingByteBuffer</code> from a channel and update internal members.
    /// </summary>
    /// <param name="rbc"> interface to pass data from io to buffer </param>
    /// <returns> bytes read or 0 if there's no more space left in the buffer
    ///         </returns>
    internal int readFrom(armi4net.IReadDataStream rbc) {
      // Data from the stream is stored into m_Write, so free space shrinks and readable data
      // grows.
      int bytesRead = rbc.read(m_Write);
      if (bytesRead > 0) {
        updateAfterWrite(bytesRead);
      }
      return bytesRead;
    }

    /// <summary>
    /// write data from the <code>RingByteBuffer</code> to a channel and update internal members.
    /// </summary>
    /// <param name="wbc"> interface to pass data from buffer to io </param>
    /// <returns> bytes written or 0 if there's no more data left in the buffer </returns>
    internal int writeTo(IWriteDataStream wbc) {
      // Data is sent from m_Read, so freed space becomes writable again.
      int bytesWritten = wbc.send(m_Read);
      if (bytesWritten > 0) {
        updateAfterRead(bytesWritten);
      }
      return bytesWritten;
    }

    // PHASE TWO: IXXXBytePump to packet dispatching

    /// <summary>
    /// test if there are any bytes remaining for writing
    /// 
    /// </summary>
    /// <returns> <code>true</code> if there are any data bytes remaining for reading, otherwise <code>false</code>
    ///         </returns>
    internal bool hasWriteRemaining() {
      // Names are crossed: this reports readable data in m_Read, despite "write" in the name.
      return m_Read.HasRemaining;
    }

    /// <summary>
    /// test if there are any bytes remaining for reading
    /// 
    /// </summary>
    /// <returns> <code>true</code> if there are any free bytes remaining for writing, otherwise <code>false</code>
    ///         </returns>
    internal bool hasReadRemaining() {
      return m_Write.HasRemaining;
    }

    /// <summary>
    /// update internal members after a read operation to the channel had been terminated
    /// 
    /// </summary>
    /// <param name="bytesRead"> number of bytes read </param>
    private void updateAfterRead(int bytesRead) {
      m_ReadAvailable -= bytesRead;
      // A view only wraps to 0 once it reaches the array end; its limit then covers the remaining
      // data from the start.
      if (m_Read.Position == m_BufferSize) {
        m_Read.Position = 0;
        m_Read.Limit = m_ReadAvailable;
      }
      m_WriteAvailable += bytesRead;
      if (m_Write.Limit < m_BufferSize) {
        // Extends the write limit by freed space but never past the array end, because a view
        // cannot span the wrap. Example with size 100, position 90 and 30 free: 90+30=120, clamped
        // to 100.
        int bytesAboutToLimit = m_Write.Position;
        bytesAboutToLimit += m_WriteAvailable;
        if (bytesAboutToLimit > m_BufferSize) {
          bytesAboutToLimit = m_BufferSize;
        }
        m_Write.Limit = bytesAboutToLimit;
      }
    }

    /// <summary>
    /// update internal members after a write operation to the buffer had been terminated
    /// 
    /// </summary>
    /// <param name="bytesWritten"> number of bytes written </param>
    private void updateAfterWrite(int bytesWritten) {
      m_WriteAvailable -= bytesWritten;
      if (m_Write.Position == m_BufferSize) {
        m_Write.Position = 0;
        m_Write.Limit = m_WriteAvailable;
      }
      m_ReadAvailable += bytesWritten;
      // Limit already at the array end means the view cannot grow further until it wraps.
      if (m_Read.Limit < m_BufferSize) {
        int bytesAboutToLimit = m_Read.Position;
        bytesAboutToLimit += m_ReadAvailable;
        if (bytesAboutToLimit > m_BufferSize) {
          bytesAboutToLimit = m_BufferSize;
        }
        m_Read.Limit = bytesAboutToLimit;
      }
    }

    public override string ToString() {
      return base.ToString();
    }
  }

}
