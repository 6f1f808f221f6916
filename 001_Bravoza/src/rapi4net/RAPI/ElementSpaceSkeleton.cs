using System;

using armi4net;

namespace rapi4net.RAPI {

/// <summary>
/// Dispatch base for an element space. Label requests come in as notifications, so no reply travels
/// back on the same call.
/// </summary>
abstract class ElementSpaceSkeleton : ISkeletonObject, IElementSpace {
  /** returns the local object ID of this skeleton object, or zero if no valid local
    object ID has been assigned yet. */
  public int getLocalObjectId() {
    // This returns zero until the framework activates the object.
    return m_ObjectID;
  }

  /** this method implements heartbeats, it does not do
    anything, but ensures that the remote side still is reachable */
  public void heartbeat() {
  }

  /** this method returns the version string corresponding to the IDL compiled to create this code */
  public string getVersion() {
    return "a3c71aeb3ba6f8fc81b3e66454d8340aef18ec0d";
  }

  /** this method returns version string corresponding to the IDL compiled to create this code */
  public string generatedVersion() {
    return "a3c71aeb3ba6f8fc81b3e66454d8340aef18ec0d";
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
    // getLabels and sendNewLabels are one-way, and their results have to be delivered another way,
    // keyed by requestNr.
    switch (methodId) {
    case ElementSpaceIds.Method.ID.getLabels:
      getLabelsNotify(pe);
      break;
    case ElementSpaceIds.Method.ID.sendNewLabels:
      sendNewLabelsNotify(pe);
      break;
    default:
      throw new Exception("internal error");
    }
  }

  /** this method is used by the general framework and should not be called or used
    for anything else than implementing the interface */
  public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi) {
    // This handles only synchronous methods that need a reply. Timeouts are rewrapped and keep the
    // original as the inner exception.
    try {
      switch (methodId) {
      case ElementSpaceIds.Method.ID.heartbeat:
        heartbeatInvoke(pe, pi);
        break;
      case ElementSpaceIds.Method.ID.getVersion:
        getVersionInvoke(pe, pi);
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
    // The empty scope still has to be entered and left to match the packet layout.
    pe.enterScope(ElementSpaceIds.Method.heartbeat.InArg.Names);
    pe.leaveScope();

    heartbeat();

    pi.enterScope(ElementSpaceIds.Method.heartbeat.OutArg.Names);
    pi.leaveScope();
  }

  // unmarshalling code for getVersion
  private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(ElementSpaceIds.Method.getVersion.InArg.Names);
    pe.leaveScope();

    string __result__;
    __result__ = getVersion();

    pi.enterScope(ElementSpaceIds.Method.getVersion.OutArg.Names);
    pi.insertString(ElementSpaceIds.Method.getVersion.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for getLabels
  private void getLabelsNotify(IPacketExtractor pe) {
    int requestNr = 0;


    pe.enterScope(ElementSpaceIds.Method.getLabels.InArg.Names);
    // requestNr is the only argument, and the handler uses it to tag whatever it sends later.
    pe.extractInt(ElementSpaceIds.Method.getLabels.InArg.ID.requestNr, ref requestNr);
    pe.leaveScope();

    getLabels(requestNr);
  }

  // unmarshalling code for sendNewLabels
  private void sendNewLabelsNotify(IPacketExtractor pe) {
    int requestNr = 0;
    // This is empty by default, so the handler gets an empty array rather than null if nothing is
    // extracted into it.
    string[] labels = new string[0];


    pe.enterScope(ElementSpaceIds.Method.sendNewLabels.InArg.Names);
    pe.extractInt(ElementSpaceIds.Method.sendNewLabels.InArg.ID.requestNr, ref requestNr);
    pe.extractStringSequence(ElementSpaceIds.Method.sendNewLabels.InArg.ID.labels, ref labels);
    pe.leaveScope();

    sendNewLabels(requestNr, labels);
  }
  /** abstract callback methods; implement these methods to implement this skeleton. */
  public abstract void getLabels(int requestNr);
  public abstract void sendNewLabels(int requestNr, string[] labels);

  /** local object ID assigned to the callback skeleton object */
  private int m_ObjectID;
  /** skeleton object's core */
  private ICore m_Core;

  /** constructor */
  public ElementSpaceSkeleton() {
    m_ObjectID = 0;
    m_Core = null;
  }

  /** this method calls the core, so this skeleton object no longer will be called remotely */
  public void deactivate() {
    // This needs an assigned core, because m_Core stays null until setLocalObjectId runs.
    m_Core.deactivate(this);
  }

  /** give access to the skeleton object's core */
  public ICore getCore() {
    return m_Core;
  }

} // class ElementSpaceSkeleton

} // namespace rapi4net.RAPI
