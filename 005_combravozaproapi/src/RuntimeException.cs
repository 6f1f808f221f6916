using System;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// This exception will be thrown in case an exception occurs at runtime when creating a connection
    /// using the service provider.
    /// </summary>
    public class RuntimeException : Exception
    {
        /// <summary>
        ///  Constructs a <see cref="RuntimeException"/> instance, with a custom message.
        /// </summary>
        /// <param name="message">a custom error message to use for this exception.</param>
        public RuntimeException(String message) : base(message)
        {
        }

        /// <summary>
        /// Constructs a <see cref="RuntimeException"/> instance, with a custom message
        /// and exception that was reported originally.
        /// </summary>
        /// <param name="message">a custom error message to use for this exception.</param>
        /// <param name="innerException">the original exception that occurred.</param>
        public RuntimeException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
