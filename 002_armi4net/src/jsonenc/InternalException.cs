/*
 * Exception type the JSON packet code throws to wrap parse, conversion and send failures, keeping
 * the cause as the inner exception when there is one.
 */
using System;

namespace armi4net.jsonenc
{
    class InternalException : Exception
    {
        public InternalException()
            : base()
        {
        }

        public InternalException(String message)
            : base(message)
        {
        }

        public InternalException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
