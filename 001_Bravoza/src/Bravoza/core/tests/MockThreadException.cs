/*
 * Defines an ApplicationException subtype whose only constructor takes a message and an inner
 * exception.
 */
using System;

namespace Bravoza.core.tests {
    class MockThreadException : ApplicationException {
        public MockThreadException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
