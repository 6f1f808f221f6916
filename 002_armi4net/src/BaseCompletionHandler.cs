namespace armi4net
{
    /// <summary>
    /// Base completion handler class
    /// </summary>
    public abstract class BaseCompletionHandler : ICompletionHandler
    {
        /// <summary>
        /// completes the current request in the IPackageExtractor
        /// </summary>
        /// <param name="pe">IPackageExtractor</param>
        abstract public void complete(IPacketExtractor pe);

        /// <summary>
        /// calls the local time out exception containing an error message
        /// </summary>
        /// <param name="strErrorMessage"></param>
        public void timeOutException(string strErrorMessage)
        {
            // Never returns normally; the completion is turned into a local exception that
            // propagates to whoever invoked complete or dispatched the error code.
            throw new TimeOutException(strErrorMessage);
        }

        /// <summary>
        /// calls the local remote null pointer exception containing an error message
        /// </summary>
        /// <param name="strErrorMessage"></param>
        public void remoteNullPointerException(string strErrorMessage)
        {
            // Same rule as timeOutException: this always throws, so code after the call is
            // unreachable.
            throw new RemoteNullPointerException(strErrorMessage);
        }

        /// <summary>
        /// calls the local remote exception exception containing an error message
        /// </summary>
        /// <param name="strErrorMessage"></param>
        public void remoteException(string strErrorMessage)
        {
            throw new RemoteException(strErrorMessage);
        }

        /// <summary>
        /// calls the local user exception exception containing an error number and error message
        /// </summary>
        /// <param name="nErrorCode">error number</param>
        /// <param name="strErrorMessage"></param>
        public void userException(int nErrorCode, string strErrorMessage)
        {
            // The error code is carried on the exception so callers can branch on ErrorCode rather
            // than parse the message.
            throw new UserException(nErrorCode, strErrorMessage);
        }
    }
}
