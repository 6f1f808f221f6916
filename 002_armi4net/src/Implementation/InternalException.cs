/*
 * Exception the implementation raises for internal failures, such as a negative read count or a
 * refused slave registration.
 */
using System;

namespace armi4net.Implementation
{

    internal class InternalException : Exception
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
