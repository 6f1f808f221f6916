using System;

namespace armi4net
{
	/// <summary>
	/// exception raised when ARMI4net receive a time-out code
	/// </summary>
	public class TimeOutException : Exception
    {
        /// <summary>
        /// Raised locally by BaseCompletionHandler.timeOutException; the message is passed through
        /// unchanged.
        /// </summary>
        public TimeOutException() :
            base()
        {
        }

        public TimeOutException(string message) :
            base(message)
        {
        }

        public TimeOutException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
