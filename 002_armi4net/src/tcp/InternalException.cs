/*
 * Plain exception type for the tcp namespace, separate from the same-named class in net; its
 * constructors only forward to Exception.
 */
using System;

namespace armi4net.tcp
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
