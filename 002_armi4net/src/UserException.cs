using System;

namespace armi4net
{
	/// <summary>
	/// exception thrown when the remote object implementation encountered a error
	/// </summary>
	public class UserException : Exception
	{
        /// <summary>
        /// defines the numeric error code to associate with this exception
        /// </summary>
        private int m_nErrorCode;

        /// <summary>
        /// gets the numeric error code to associate with this exception
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return m_nErrorCode;
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nErrorCode">numeric error code</param>
		/// <param name="message">messagee for the exception</param>
		public UserException(int nErrorCode, string message) : base(message)
		{
            // Set only here; the code is read-only afterwards and passed on as reported by the
            // remote implementation.
            m_nErrorCode = nErrorCode;
		}
	}
}
