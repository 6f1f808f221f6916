using System;

using armi4net;

namespace rapi4net.RAPI {

/// <summary>
/// Dispatch base for the server entry object. Its only business method creates sessions.
/// </summary>
abstract class ServerSkeleton : ISkeletonObject, IServer {
  /** returns the local object ID of this skeleton object, or zero if no valid local
    object ID has been assigned yet. */
  public int getLocalObjectId() {
    // Zero until the framework assigns an ID.
    return m_ObjectID;
  }

  /** this method implements heartbeats, it does not do
    anything, but ensures that the remote side still is reachable */
  public void heartbeat() {
  }

  /** this method returns the version string corresponding to the IDL compiled to create this code */
  public string getVersion() {
    return "f0f0e164b7f345f06af6264ff4b1d00873d189d8";
  }

  /** this method returns version string corresponding to the IDL compiled to create this code */
  public string generatedVersion() {
    return "f0f0e164b7f345f06af6264ff4b1d00873d189d8";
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
    // This treats zero as "no ID assigned".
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
    // The server has no notifications, so every notify packet throws.
    throw new Exception("internal error");
  }

  /** this method is used by the general framework and should not be called or used
    for anything else than implementing the interface */
  public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi) {
    // Timeouts are rewrapped with the original as the inner exception, and other exceptions
    // propagate unchanged.
    try {
      switch (methodId) {
      case ServerIds.Method.ID.heartbeat:
        heartbeatInvoke(pe, pi);
        break;
      case ServerIds.Method.ID.getVersion:
        getVersionInvoke(pe, pi);
        break;
      case ServerIds.Method.ID.createSession:
        createSessionInvoke(pe, pi);
        break;
      default:
        throw new Exception("internal error");
      }
    } catch (TimeOutException e) {
      throw new Exception("timeout",e);
    }
  }

  // unmarshalling code for heartbeat
  private void heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // The scope is entered and left even though there is nothing to read, so the layout stays in
    // step.
    pe.enterScope(ServerIds.Method.heartbeat.InArg.Names);
    pe.leaveScope();

    heartbeat();

    pi.enterScope(ServerIds.Method.heartbeat.OutArg.Names);
    pi.leaveScope();
  }

  // unmarshalling code for getVersion
  private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(ServerIds.Method.getVersion.InArg.Names);
    pe.leaveScope();

    string __result__;
    __result__ = getVersion();

    pi.enterScope(ServerIds.Method.getVersion.OutArg.Names);
    pi.insertString(ServerIds.Method.getVersion.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for createSession
  private void createSessionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    string apiVersion = "";
    // The callback is a remote object supplied by the caller, and a new session can use it for
    // status messages and shutdown.
    ISessionCallback callback = null;
    Status status = new Status();


    pe.enterScope(ServerIds.Method.createSession.InArg.Names);
    // apiVersion is passed through as received. No check against the version strings of this code
    // happens at this point.
    pe.extractString(ServerIds.Method.createSession.InArg.ID.apiVersion, ref apiVersion);
    pe.extractObject<ISessionCallback>(ServerIds.Method.createSession.InArg.ID.callback, ref callback);
    pe.extractRecord<Status>(ServerIds.Method.createSession.InArg.ID.status, ref status);
    pe.leaveScope();

    ISession __result__;
    __result__ = createSession(apiVersion, callback, ref status);

    pi.enterScope(ServerIds.Method.createSession.OutArg.Names);
    // Status is written before the session object, matching the reply layout.
    pi.insertRecord(ServerIds.Method.createSession.OutArg.ID.status, status);
    pi.insertObject<ISession>(ServerIds.Method.createSession.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }
  /** abstract callback methods; implement these methods to implement this skeleton. */
  public abstract ISession createSession(string apiVersion, ISessionCallback callback, ref Status status);

  /** local object ID assigned to the callback skeleton object */
  private int m_ObjectID;
  /** skeleton object's core */
  private ICore m_Core;

  /** constructor */
  public ServerSkeleton() {
    m_ObjectID = 0;
    m_Core = null;
  }

  /** this method calls the core, so this skeleton object no longer will be called remotely */
  public void deactivate() {
    // This throws NullReferenceException if called before activation.
    m_Core.deactivate(this);
  }

  /** give access to the skeleton object's core */
  public ICore getCore() {
    return m_Core;
  }

} // class ServerSkeleton

} // namespace rapi4net.RAPI
