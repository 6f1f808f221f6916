using System;
using System.Text;

namespace armi4net.jsonenc
{
    // the partial parser gets data one character by one character. It collects
    // data until it finds a complete JsonPacket (with doesn't even need to be
    // valid - it just needs to be finished).
    class PartialParser
    {
        /// <summary>
        /// Raw bytes are compared with these ASCII values. In UTF-8 every byte of a multi-byte
        /// character is 0x80 or above, so these values never match inside one.
        /// </summary>
        private const byte DoubleQuoteByte = (byte)'"';
        private const byte EscapeByte = (byte)'\\';
        private const byte CurlyOpen = (byte)'{';
        private const byte CurlyClose = (byte)'}';
        private const byte BracketOpen = (byte)'[';
        private const byte BracketClose = (byte)']';

        // status variables which keep track on what happened in the past
        private int m_nCurlyBracketCount;
        /// <summary>
        /// Counts of unclosed curly and square brackets; a packet ends when a closing bracket
        /// brings both counts to zero.
        /// </summary>
        private int m_nSquareBracketCount;
        /// <summary>
        /// Set between an opening and a closing double quote. It is kept across calls, so a string
        /// cut off at a buffer end is resumed with the next buffer.
        /// </summary>
        private Boolean m_bInLiteral;
        /// <summary>
        /// Set after a backslash inside a string, so the next byte, such as an escaped quote, does
        /// not end the string.
        /// </summary>
        private Boolean m_bInEscapeMode;
        /// <summary>
        /// Holds an incomplete multi-byte sequence between decodeByte calls and between buffers.
        /// </summary>
        private Decoder m_Decoder = Encoding.UTF8.GetDecoder();

        // constructor
        internal PartialParser()
        {
            reset();
        }

        // reset parser
        internal void reset()
        {
            m_nCurlyBracketCount = 0;
            m_nSquareBracketCount = 0;
            m_bInLiteral = false;
            m_bInEscapeMode = false;
            m_Decoder.Reset();
        }

        // decode a single byte, keeping incomplete multi-byte sequences for later
        private string decodeByte(byte bInChar)
        {
            // Two chars, because one byte that completes a four-byte sequence yields a surrogate
            // pair. For é (0xC3 0xA9) the first call returns an empty string and the second
            // returns the character.
            char[] chars = new char[2];
            int count = m_Decoder.GetChars(new Byte[] { bInChar }, 0, 1, chars, 0);
            return new string(chars, 0, count);
        }

        // consume data until packet ends
        internal Boolean consumeData(ByteBuffer buffer, ref string strJsonPacket)
        {
            // Finish a string that the previous buffer cut off before scanning for brackets again.
            if (m_bInLiteral)
            {
                consumeLiteral(buffer, ref strJsonPacket);
                if (m_bInLiteral)
                {
                    return false;   // buffer is empty
                }
            }

            while (buffer.HasRemaining)
            {
                byte bInChar = buffer.get();
                switch(bInChar)
                {
                    case CurlyOpen:
                        m_nCurlyBracketCount++;
                        strJsonPacket += decodeByte(bInChar);
                        break;
                    case CurlyClose:
                        // A closing bracket that is outside every open bracket is not kept in the
                        // packet text.
                        if (m_nCurlyBracketCount > 0 || m_nSquareBracketCount > 0)
                        {
                            strJsonPacket += decodeByte(bInChar);
                        }
                        m_nCurlyBracketCount--;
                        // Returns with the rest of the buffer still unread. For {"a":1} the final
                        // } takes the curly count from 1 to 0 here, and the caller takes the
                        // accumulated text and clears it.
                        if (0 == m_nCurlyBracketCount && 0 == m_nSquareBracketCount)
                        {
                            // found packet
                            return true;
                        }
                        break;
                    case BracketOpen :
                        m_nSquareBracketCount++;
                        strJsonPacket += decodeByte(bInChar);
                        break;
                    case BracketClose :
                        if (m_nCurlyBracketCount > 0 || m_nSquareBracketCount > 0)
                        {
                            strJsonPacket += decodeByte(bInChar);
                        }
                        m_nSquareBracketCount--;
                        if (0 == m_nCurlyBracketCount && 0 == m_nSquareBracketCount)
                        {
                            // found packet
                            return true;
                        }
                        break;
                    case DoubleQuoteByte:
                        // A quote outside any bracket is dropped, and consumeLiteral then skips
                        // that string's bytes without keeping them.
                        if (m_nCurlyBracketCount > 0 || m_nSquareBracketCount > 0)
                        {
                            strJsonPacket += decodeByte(bInChar);
                        }
                        m_bInLiteral = true;
                        consumeLiteral(buffer, ref strJsonPacket);
                        break;
                    default :
                        // Bytes between packets, such as whitespace, are discarded.
                        if (m_nCurlyBracketCount > 0 || m_nSquareBracketCount > 0)
                        {
                            strJsonPacket += decodeByte(bInChar);
                        }
                        break;
                }
            }
            return false;   // buffer is empty
        }

        private void consumeLiteral(ByteBuffer buffer, ref string strJsonPacket)
        {
            byte bInChar;
            // Inside a packet every byte of the string is appended, including its closing quote
            // and any escaped byte; outside a packet the string is only skipped.
            if (m_nCurlyBracketCount > 0 || m_nSquareBracketCount > 0) {
                while (buffer.HasRemaining)
                {                
                    bInChar = buffer.get();
                    strJsonPacket += decodeByte(bInChar);
                    // The byte after a backslash is taken as is, so an escaped quote or backslash
                    // does not change the parser's state.
                    if (m_bInEscapeMode)
                    {
                        m_bInEscapeMode = false;
                        continue;
                    }
                    switch(bInChar)
                    {
                        case DoubleQuoteByte:
                            m_bInLiteral = false;
                            return;
                        case EscapeByte:        // toggle escape mode
                            m_bInEscapeMode = true;
                            break;
                    }
                }
            }
            else {
                while (buffer.HasRemaining)
                {                
                    bInChar = buffer.get();
                    if (m_bInEscapeMode)
                    {
                        m_bInEscapeMode = false;
                        continue;
                    }
                    switch(bInChar)
                    {
                        case DoubleQuoteByte: 
                            m_bInLiteral = false;
                            return;
                        case EscapeByte:        // toggle escape mode
                            m_bInEscapeMode = true;
                            break;
                    }
                }
            }
        }
    }
}
