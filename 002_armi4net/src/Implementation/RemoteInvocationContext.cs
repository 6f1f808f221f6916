namespace armi4net.Implementation {

  /// <summary>
  /// defines a handling context for remote invocations.
  /// </summary>
  /// <seealso cref= DispatchChannel </seealso>
  /// <seealso cref= IRemoteObject </seealso>
  /// <seealso cref= RemoteInvocationRequest </seealso>
  internal class RemoteInvocationContext : IRemoteInvocationContext {

    /// <summary>the engine used by the remote invocation context</summary>
    internal Core m_Core;
    /// <summary>
    /// the incoming packet which caused the result the packet which has to be send as answer.
    /// generally there are all necessary information available to generate an answer packet.
    /// </summary>
    internal IPacket m_PacketIn;

    /// <summary> the outgoing packet</summary>
    internal IPacket m_PacketOut;

      /// <summary>
      /// internally resets the remote invocation context. we cannot create and destroy the remote invocation
      /// context for every remote method invocation for performance reasons.
      /// </summary>
      internal void reset() {
            // Pooled reuse: m_PacketOut is not cleared here, so the previous outgoing packet stays
            // referenced until it is overwritten.
            m_Core = null;
            m_PacketIn = null;
            m_DispatchContext = null;
       }
       internal IDispatchContext m_DispatchContext;

       // IRemoteInvocationContext
       public ICore Core { get {
           return m_Core;
       } }
       // IRemoteInvocationContext
       public IPacket PacketIn { get {
           return m_PacketIn;
       } }
       // IRemoteInvocationContext
       public IPacket PacketOut { get {
           return m_PacketOut;
       } }
       // IRemoteInvocationContext
       public IConnection Connection { get {
             // Returns null after reset or before a dispatch context is assigned.
             if (m_DispatchContext == null) {
               return null;
             }
             return m_DispatchContext.Connection;
       } }
     }
}
