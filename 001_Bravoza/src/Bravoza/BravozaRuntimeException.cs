using System;

namespace Bravoza
{
    /// <summary>
    /// Thrown in case of a runtime error
    /// </summary>
    public class BravozaRuntimeException : BravozaException
    {
        /// <summary>
        /// Always tagged with AM_Runtime; callers supply only the message text.
        /// </summary>
        public BravozaRuntimeException(String message)
            : base(BravozaMessageCode.AM_Runtime, message)
        {
        }
    }
}
