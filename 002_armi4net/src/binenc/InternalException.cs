using System;

namespace armi4net.binenc
{
    /// <summary>
    /// Raised when a binary packet cannot be built or parsed (bad header, CRC or length).
    /// </summary>
    class InternalException : Exception
    {
        public InternalException()
            : base()
        {
        }

        public InternalException(string message)
            : base(message)
        {
        }

        public InternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
