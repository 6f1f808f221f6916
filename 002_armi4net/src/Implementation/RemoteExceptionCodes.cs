namespace armi4net.Implementation {

  /// <summary>
  /// a collection of value which are sent as error codes with the InvocationResult to notify the invoker of
  /// a communication problem.
  /// </summary>
  internal class RemoteExceptionCodes {
    /// <summary>the remote implementation runs into a <code>NullPointerException</code></summary>
    internal const int NullPointer = -1;
    /// <summary>general error</summary>
    internal const int General = -2;
    /// <summary>internal abandoned exception</summary>
    internal const int WaitAbandoned = -3;
  }

}
