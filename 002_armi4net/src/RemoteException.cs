using System;

namespace armi4net
{
	/// <summary>
	/// exception raised when ARMI4net receive a '1' error code
	/// </summary>
	public class RemoteException : Exception
    {
        /// <summary>
        /// Thrown locally by BaseCompletionHandler.remoteException when the remote side reports
        /// this error.
        /// </summary>
        public RemoteException() :
            base()
        {
        }

        public RemoteException(string message) :
            base(message)
        {
        }

        public RemoteException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
