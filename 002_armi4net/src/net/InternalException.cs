/*
 * Plain exception type for the net namespace; its three constructors only forward the message and
 * inner exception to Exception.
 */
using System;

namespace armi4net.net
{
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
