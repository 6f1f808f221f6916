using System.Collections.Generic;
using armi4net.internals;
using Spring.Threading.Locks;

namespace armi4net.Implementation {

	/// <summary>Factory for dispatch packets consisting of a DispatchInfo and a payload.</summary>
	internal class PacketFactory : IDispatchContext {

		  /// <summary>lock to manage access to the counter </summary>
		  private readonly ILock m_Lock;

		  /// <summary>parent <code>DispatchChannel</code> </summary>
		  private readonly Connection m_Connection;

		  /// <summary>our packet protocol </summary>
		  private readonly IPacketProtocol m_PacketProtocol;

		  /// <summary>
		  /// contains a map of ids to <code>CompletionHandlers</code>. the keys are the ids which were send in the outgoing
		  /// invocation request.
		  /// </summary>
		  private readonly IDictionary<int, IInternalCompletionHandler> m_mapId2CompletionHandler;

		  /// <summary>an unique not yet used id for a <code>CompletionHandler</code> </summary>
		  private int m_nLastCompletionHandlerId;

          /// <summary>
          /// Owns the id to completion handler map for one connection and builds its INVOKE,
          /// NOTIFY, RESPONSE and ERROR packets; the map is guarded by a fair reentrant lock
          /// because requests and responses arrive on different threads.
          /// </summary>
          internal PacketFactory(Connection connection, IPacketProtocol packetProtocol) {
		    m_Lock = new ReentrantLock(true);
		    m_Connection = connection;
		    m_PacketProtocol = packetProtocol;
		    m_mapId2CompletionHandler = new Dictionary<int, IInternalCompletionHandler>();
		    // Ids start at 1 so that a zero read from a short or damaged packet matches no stored
		    // handler and yields null instead of waking an unrelated caller.
		    m_nLastCompletionHandlerId = 1; // lets start at '1' - 0 would lead to some problems, if an out of bounds read occurs (better to create a bogus error than a real one)
		  }

		  /// <summary>
		  /// called by parent <code>DispatchContext</code> to retrieve a reference to the <code>CompletionHandler</code> which
		  /// received it's method invocation result. removes back reference (garbage collection becomes possible)
		  /// </summary>
		  /// <param name="completionHandlerId">
		  ///            the id which was send with the method invocation request </param>
		  /// <returns> the callback which received the remote method invocation result
		  /// @see CompletionHandler
		  /// @see DispatchContext#processInvocationRespons </returns>
		  public IInternalCompletionHandler retrieveCompletionHandler(int completionHandlerId) {
			  // Returns null for an unknown or already retrieved id; removal under the lock means
			  // a second response with the same id finds nothing.
			  IInternalCompletionHandler completionHandler = null;

			  m_Lock.Lock();
			  try {
				  // keep in mind TryGetValue for 'non found' doesn't throw an exception
				  if (m_mapId2CompletionHandler.TryGetValue(completionHandlerId, out completionHandler)) {
					  // Removing the entry here drops the map's reference so each handler is
					  // completed at most once and can be collected.
					  m_mapId2CompletionHandler.Remove(completionHandlerId);
				  }

				  return completionHandler;
			  } finally {
				  m_Lock.Unlock();
			  }
		  }

		  // IDispatchContext
		  public IPacket createResponsePacket(int responseId) {
			  // The response packet is returned, not queued, so the caller can append the result
			  // payload before enqueueing it.
			  IPacket packet = m_PacketProtocol.createOutPacket(m_Connection.Core);
			  IPacketInserter inserter = packet.PacketInserter;

              DispatchInfoHack di = new DispatchInfoHack();
              di.type = (byte)DispatchIds.OperationType.RESPONSE;
              di.result = new DispatchInfoResult();
              di.result.completionHandlerId = responseId;

			  // Every packet starts with the same dispatch info record in the Names scope; the
			  // receiving side extracts record 0 from that scope to learn the operation type.
			  inserter.enterScope(DispatchIds.Field.Names);
			  inserter.insertRecord(0, di);
			  inserter.leaveScope();

			  return packet;
		  }

		  // IDispatchContext
		  public void sendErrorPacket(int responseId, int nErrorCode, string strMessage) {
			  // Unlike createResponsePacket, an error packet carries no payload, so it is queued
			  // at once.
			  IPacket packet = m_PacketProtocol.createOutPacket(m_Connection.Core);
			  IPacketInserter inserter = packet.PacketInserter;

              DispatchInfoHack di = new DispatchInfoHack();
              di.type = (byte)DispatchIds.OperationType.ERROR;
              di.error = new DispatchInfoError();
              di.error.completionHandlerId = responseId;
              di.error.errorCode = nErrorCode;
              di.error.errorMsg = strMessage;

			  inserter.enterScope(DispatchIds.Field.Names);
			  inserter.insertRecord(0, di);
			  inserter.leaveScope();

			  // insert the response packet into the out queue
              enqueue(packet);
		  }

		  /// <summary>get the <code>DispatchChannel</code> the data packet is for </summary>
		  /// <returns> the <code>DispatchChannel</code> </returns>
		  public IConnection Connection { get {
                return m_Connection;
            } }

		  /// <summary>enqueue a packet for sending </summary>
		  /// <param name="packet"> packet to send </param>
		  public void enqueue(IPacket packet) {
			  m_Connection.enqueue(packet);
		  }

		  /// <summary>called when the parent <code>DispatchContext</code> terminates </summary>
		  internal void clearCompletionHandlers() {
			  // Clearing drops every outstanding handler; responses that arrive later map to null
			  // and their waiting callers wake only through their own timeout.
			  m_Lock.Lock();
			  try {
				  // cleanup all references to outstanding remote calls (needed to avoid garbage collection)
				  m_mapId2CompletionHandler.Clear();
			  } finally {
				  m_Lock.Unlock();
			  }
		  }

		  /// <summary>create a remote invocation request packet </summary>
		  /// <param name="localObjectId"> id of the object to invoke </param>
		  /// <param name="methodId"> id of the method to invoke </param>
		  /// <param name="completionHandler"> completion callback </param>
		  /// <returns> packet </returns>
		  internal IPacket createRequestPacket(int localObjectId, int methodId, IInternalCompletionHandler completionHandler) {
			  // A null handler selects a NOTIFY packet with no completion id, so no reply is
			  // expected and nothing is stored in the map.
			  IPacket packet = m_PacketProtocol.createOutPacket(m_Connection.Core);
			  IPacketInserter inserter = packet.PacketInserter;

			  if (completionHandler != null) {
				  // The handler is registered before the packet exists on the wire, so a fast
				  // reply can always find it.
				  int nCompletionHandlerId = storeNewCompletionHandler(completionHandler);

                  DispatchInfoHack di = new DispatchInfoHack();
                  di.type = (byte)DispatchIds.OperationType.INVOKE;
                  di.invoke = new DispatchInfoInvoke();
                  di.invoke.objectId = localObjectId;
                  di.invoke.completionHandlerId = nCompletionHandlerId;
                  di.invoke.methodId = methodId;

				  inserter.enterScope(DispatchIds.Field.Names);
                  inserter.insertRecord(0, di);
				  inserter.leaveScope();

			  } else {
                  DispatchInfoHack di = new DispatchInfoHack();
                  di.type = (byte)DispatchIds.OperationType.NOTIFY;
                  di.notify = new DispatchInfoNotify();
                  di.notify.objectId = localObjectId;
                  di.notify.methodId = methodId;

				  inserter.enterScope(DispatchIds.Field.Names);
				  inserter.insertRecord(0, di);
				  inserter.leaveScope();
			  }

			  return packet;
		  }

		  /// <summary>add a callback to the mapping under a new id </summary>
		  /// <param name="completionHandler"> completion callback </param>
		  /// <returns> id the id the callback was stored to </returns>
		  private int storeNewCompletionHandler(IInternalCompletionHandler completionHandler) {
			  m_Lock.Lock();
			  int completionHandlerId;
			  try {
				  // an unique id is needed to make it possible to receive a response and to map the response to the correct completion handler
				  completionHandlerId = m_nLastCompletionHandlerId++;
				  m_mapId2CompletionHandler.Add(completionHandlerId, completionHandler);
			  } finally {
				  m_Lock.Unlock();
			  }
			  return completionHandlerId;
		  }

          // members
          /// <summary>classname for logging purposes</summary>
          private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}

}
