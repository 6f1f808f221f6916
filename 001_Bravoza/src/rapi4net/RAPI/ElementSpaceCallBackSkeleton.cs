using System;

using armi4net;

namespace rapi4net.RAPI {

/// <summary>
/// Dispatch base for element space callbacks. Apart from heartbeat and getVersion, every method is
/// a one-way notification.
/// </summary>
abstract class ElementSpaceCallBackSkeleton : ISkeletonObject, IElementSpaceCallBack {
  /** returns the local object ID of this skeleton object, or zero if no valid local
    object ID has been assigned yet. */
  public int getLocalObjectId() {
    // This returns zero until setLocalObjectId has run.
    return m_ObjectID;
  }

  /** this method implements heartbeats, it does not do
    anything, but ensures that the remote side still is reachable */
  public void heartbeat() {
  }

  /** this method returns the version string corresponding to the IDL compiled to create this code */
  public string getVersion() {
    return "5fb9c88039677b45444692925780d8eb477e381b";
  }

  /** this method returns version string corresponding to the IDL compiled to create this code */
  public string generatedVersion() {
    return "5fb9c88039677b45444692925780d8eb477e381b";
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
    // Zero is the sentinel for "no ID", so zero is never a usable object ID.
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
    // Only the two data callbacks come in as notifications, and anything else throws.
    switch (methodId) {
    case ElementSpaceCallBackIds.Method.ID.onElementNames:
      onElementNamesNotify(pe);
      break;
    case ElementSpaceCallBackIds.Method.ID.newElementNumbers:
      newElementNumbersNotify(pe);
      break;
    default:
      throw new Exception("internal error");
    }
  }

  /** this method is used by the general framework and should not be called or used
    for anything else than implementing the interface */
  public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi) {
    // Only heartbeat and getVersion expect a reply. A timeout is turned into a generic Exception
    // that keeps the cause as its inner exception.
    try {
      switch (methodId) {
      case ElementSpaceCallBackIds.Method.ID.heartbeat:
        heartbeatInvoke(pe, pi);
        break;
      case ElementSpaceCallBackIds.Method.ID.getVersion:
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
    // The scope is opened and closed with no reads so the argument layout stays in sync.
    pe.enterScope(ElementSpaceCallBackIds.Method.heartbeat.InArg.Names);
    pe.leaveScope();

    heartbeat();

    pi.enterScope(ElementSpaceCallBackIds.Method.heartbeat.OutArg.Names);
    pi.leaveScope();
  }

  // unmarshalling code for getVersion
  private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(ElementSpaceCallBackIds.Method.getVersion.InArg.Names);
    pe.leaveScope();

    string __result__;
    __result__ = getVersion();

    pi.enterScope(ElementSpaceCallBackIds.Method.getVersion.OutArg.Names);
    pi.insertString(ElementSpaceCallBackIds.Method.getVersion.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for onElementNames
  private void onElementNamesNotify(IPacketExtractor pe) {
    // totalLength and offset describe where this batch of names sits in the full list. For
    // example, totalLength 1000, offset 200 and 50 names cover positions 200 to 249.
    int requestNr = 0;
    int totalLength = 0;
    int offset = 0;
    string[] names = new string[0];
    Status status = new Status();


    pe.enterScope(ElementSpaceCallBackIds.Method.onElementNames.InArg.Names);
    pe.extractInt(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.requestNr, ref requestNr);
    pe.extractInt(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.totalLength, ref totalLength);
    pe.extractInt(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.offset, ref offset);
    // The names array may be shorter than totalLength, because the list can arrive in several
    // notifications.
    pe.extractStringSequence(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.names, ref names);
    pe.extractRecord<Status>(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.status, ref status);
    pe.leaveScope();

    // Status arrives as a plain value, not ref, because nothing is sent back for a notification.
    onElementNames(requestNr, totalLength, offset, names, status);
  }

  // unmarshalling code for newElementNumbers
  private void newElementNumbersNotify(IPacketExtractor pe) {
    int requestNr = 0;
    int[] nrs = new int[0];
    Status status = new Status();


    pe.enterScope(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.Names);
    pe.extractInt(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.ID.requestNr, ref requestNr);
    // nrs starts as an empty array, so the handler never receives null from these defaults.
    pe.extractIntSequence(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.ID.nrs, ref nrs);
    pe.extractRecord<Status>(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.ID.status, ref status);
    pe.leaveScope();

    newElementNumbers(requestNr, nrs, status);
  }
  /** abstract callback methods; implement these methods to implement this skeleton. */
  public abstract void onElementNames(int requestNr, int totalLength, int offset, string[] names, Status status);
  public abstract void newElementNumbers(int requestNr, int[] nrs, Status status);

  /** local object ID assigned to the callback skeleton object */
  private int m_ObjectID;
  /** skeleton object's core */
  private ICore m_Core;

  /** constructor */
  public ElementSpaceCallBackSkeleton() {
    m_ObjectID = 0;
    m_Core = null;
  }

  /** this method calls the core, so this skeleton object no longer will be called remotely */
  public void deactivate() {
    // This calls m_Core, so it can only be used after activation.
    m_Core.deactivate(this);
  }

  /** give access to the skeleton object's core */
  public ICore getCore() {
    return m_Core;
  }

} // class ElementSpaceCallBackSkeleton

} // namespace rapi4net.RAPI
