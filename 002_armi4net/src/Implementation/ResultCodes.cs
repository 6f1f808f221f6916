namespace armi4net.Implementation
{
    /// <summary>
    /// Handshake result codes under the names the handshake classes use; the values are those of
    /// ResourceResult.Codes, which travel to the peer.
    /// </summary>
    internal static class ErrorDefine
    {
        internal const int CE_NONE = ResourceResult.Codes.NoError;
        internal const int CE_REDIRECT = ResourceResult.Codes.Redirect;
        /// <summary>the resolver defers the request under the cookie in strData</summary>
        internal const int CE_NOTCOMPLETED = ResourceResult.Codes.RedirectInternal;
        internal const int CE_INTERNALERROR = ResourceResult.Codes.InternalError;
        internal const int CE_JSONERROR = ResourceResult.Codes.ParseError;
        internal const int CE_SOCKETCLOSED = ResourceResult.Codes.SocketClosed;
        internal const int CE_BADMESSAGENO = ResourceResult.Codes.ProtocolError;
    }

    /// <summary>Outcome of resolving a resource, as ConnectionStore reads it.</summary>
    internal enum ResolveCode
    {
        ECRResolveAccept = ResourceResult.Codes.NoError,
        ECRResolveRedirect = ResourceResult.Codes.Redirect,
        ECRResolveRejectDefault = ResourceResult.Codes.InternalError
    }

    /// <summary>Result of a handshake or of a slave's run; every failure is negative.</summary>
    internal enum resultCode
    {
        COMPLETED = ResourceResult.Codes.NoError,
        INTERNAL_ERROR = ResourceResult.Codes.InternalError,
        CONN_ESTAB_FAIL = ResourceResult.Codes.Timeout,
        REQUEST_FAIL = -10,
        COMM_FAIL = -11
    }
}
