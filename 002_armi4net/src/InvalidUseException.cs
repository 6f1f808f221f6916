/*
 * Exception that ByteBuffer throws for out-of-bounds positions, limits or indexes, and for reads
 * or writes that underflow or overflow.
 */
using System;

namespace armi4net
{
    class InvalidUseException : Exception
    {
        public InvalidUseException()
            : base()
        { 
        }

        public InvalidUseException(string message)
            : base(message)
        {
        }

        public InvalidUseException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
