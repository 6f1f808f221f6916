namespace armi4net.Implementation {

  /// <summary>a handshake result as a comination of error code and error message</summary>
  internal class ResourceResult {
    /// <summary>information codecodes being used</summary>
    internal class Codes {
      /// <summary>redirection (used internally)</summary>
      internal const int RedirectInternal = 2;
      /// <summary>redirection</summary>
      internal const int Redirect = 1;
      /// <summary>no error</summary>
      internal const int NoError = 0;
      /// <summary>internal problem</summary>
      internal const int InternalError = -1;
      /// <summary>handshake timeout</summary>
      internal const int Timeout = -2;
      /// <summary>packet protocol parse error</summary>
      internal const int ParseError = -3;
      /// <summary>socket closed</summary>
      internal const int SocketClosed = -4;
      /// <summary>socket error</summary>
      internal const int SocketError = -5;
      /// <summary>protocoll handshake problem</summary>
      internal const int ProtocolError = -6;
      /// <summary>version missmatch of two communicating entities</summary>
      internal const int VersionMismatch = -7;
      /// <summary>resource not found</summary>
      internal const int ResourceNotFound = -8;
      /// <summary>packet protocol not available</summary>
      internal const int EncodingNotFound = -9;
    }

    // members
    /// <summary>the code to send</summary>
    internal int nCode;
    /// <summary> additional data (packet type, error message, redirection URL)</summary>
    internal string strData;

    /// <summary>constructor</summary>
    internal ResourceResult() {
      // Default is a failure, so a result that is never filled in reports an internal error.
      this.nCode = ResourceResult.Codes.InternalError;
      this.strData = "unknown error";
    }

    /// <summary>constructor</summary>
    /// <param name="_nCode"> the code to send </param>
    /// <param name="_strData"> additional data (packet type, error message, redirection URL) </param>
    internal ResourceResult(int _nCode, string _strData) {
      // Positive codes mean redirection, 0 success, and negative values errors.
      this.nCode = _nCode;
      this.strData = _strData;
    }
  }
}
