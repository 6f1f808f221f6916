using System;

using armi4net;

namespace rapi4net.RAPI {

/// <summary>
/// Dispatch base for session callbacks. Status messages arrive one-way, while serverShutdown waits
/// for a reply.
/// </summary>
abstract class SessionCallbackSkeleton : ISkeletonObject, ISessionCallback {
  /** returns the local object ID of this skeleton object, or zero if no valid local
    object ID has been assigned yet. */
  public int getLocalObjectId() {
    // Zero means not activated.
    return m_ObjectID;
  }

  /** this method implements heartbeats, it does not do
    anything, but ensures that the remote side still is reachable */
  public void heartbeat() {
  }

  /** this method returns the version string corresponding to the IDL compiled to create this code */
  public string getVersion() {
    return "6f3da30f61c3b400a117fa576ba487a6eb77b938";
  }

  /** this method returns version string corresponding to the IDL compiled to create this code */
  public string generatedVersion() {
    return "6f3da30f61c3b400a117fa576ba487a6eb77b938";
  }

  /** this method compares versions of skeleton object */
  public bool hasSameVersion() {
    return (getVersion() == generatedVersion());
  }

  /** this method compares needed for the skeleton registry code generation
    and should not be used otherwise.  */
  public bool refersToSameObject(IObject skeletonObject) {
    return (this == skeletonObject);
  }

  /** this method can be used to determine whether a skeleton object already has
    a valid local object ID. */
  public bool hasValidObjectID() {
    return (m_ObjectID != 0);
  }

  /** this method is called during activation of a skeleton object. You should not
    call this method yourself. */
  public void setLocalObjectId(int objId, ICore core) {
    m_ObjectID = objId;
    m_Core = core;
  }

  /** notifies that a packet has arrived that corresponds to a notify method. */
  public void notifyPacket(int methodId, IPacketExtractor pe) {
    // onStatusMessage is the only notification, and every other ID throws.
    switch (methodId) {
    case SessionCallbackIds.Method.ID.onStatusMessage:
      onStatusMessageNotify(pe);
      break;
    default:
      throw new Exception("internal error");
    }
  }

  /** this method is used by the general framework and should not be called or used
    for anything else than implementing the interface */
  public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi) {
    try {
      switch (methodId) {
      case SessionCallbackIds.Method.ID.heartbeat:
        heartbeatInvoke(pe, pi);
        break;
      case SessionCallbackIds.Method.ID.getVersion:
        getVersionInvoke(pe, pi);
        break;
      // serverShutdown is an invoke rather than a notify, so the sender waits until the handler
      // returns and the empty reply has been written.
      case SessionCallbackIds.Method.ID.serverShutdown:
        serverShutdownInvoke(pe, pi);
        break;
      default:
        throw new Exception("internal error");
      }
    } catch (TimeOutException e) {
      // Only timeouts are rewrapped, and any other exception leaves unchanged.
      throw new Exception("timeout",e);
    }
  }

  // unmarshalling code for heartbeat
  private void heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(SessionCallbackIds.Method.heartbeat.InArg.Names);
    pe.leaveScope();

    heartbeat();

    pi.enterScope(SessionCallbackIds.Method.heartbeat.OutArg.Names);
    pi.leaveScope();
  }

  // unmarshalling code for getVersion
  private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(SessionCallbackIds.Method.getVersion.InArg.Names);
    pe.leaveScope();

    string __result__;
    __result__ = getVersion();

    pi.enterScope(SessionCallbackIds.Method.getVersion.OutArg.Names);
    pi.insertString(SessionCallbackIds.Method.getVersion.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for onStatusMessage
  private void onStatusMessageNotify(IPacketExtractor pe) {
    // The handler receives this default record unless extraction overwrites it.
    Status status = new Status();


    pe.enterScope(SessionCallbackIds.Method.onStatusMessage.InArg.Names);
    pe.extractRecord<Status>(SessionCallbackIds.Method.onStatusMessage.InArg.ID.status, ref status);
    pe.leaveScope();

    onStatusMessage(status);
  }

  // unmarshalling code for serverShutdown
  private void serverShutdownInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(SessionCallbackIds.Method.serverShutdown.InArg.Names);
    pe.leaveScope();

    // The handler runs before the reply scope is written, so the reply only goes out once it has
    // finished.
    serverShutdown();

    pi.enterScope(SessionCallbackIds.Method.serverShutdown.OutArg.Names);
    pi.leaveScope();
  }
  /** abstract callback methods; implement these methods to implement this skeleton. */
  public abstract void onStatusMessage(Status status);
  public abstract void serverShutdown();

  /** local object ID assigned to the callback skeleton object */
  private int m_ObjectID;
  /** skeleton object's core */
  private ICore m_Core;

  /** constructor */
  public SessionCallbackSkeleton() {
    m_ObjectID = 0;
    m_Core = null;
  }

  /** this method calls the core, so this skeleton object no longer will be called remotely */
  public void deactivate() {
    // This throws if the object was never activated, because m_Core is still null.
    m_Core.deactivate(this);
  }

  /** give access to the skeleton object's core */
  public ICore getCore() {
    return m_Core;
  }

} // class SessionCallbackSkeleton

} // namespace rapi4net.RAPI
