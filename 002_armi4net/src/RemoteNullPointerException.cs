using System;

namespace armi4net
{
	/// <summary>
	/// exception raised when ARMI4net receive a nullpointer error code
	/// </summary>
	public class RemoteNullPointerException : Exception
    {
        /// <summary>
        /// Raised locally by BaseCompletionHandler.remoteNullPointerException to mirror a null
        /// reference on the remote side.
        /// </summary>
        public RemoteNullPointerException() :
            base()
        {
        }

        public RemoteNullPointerException(string message) :
            base(message)
        {
        }

        public RemoteNullPointerException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
