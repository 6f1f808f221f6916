using System;

using armi4net;

namespace rapi4net.RAPI {

/// <summary>
/// Dispatch base for a session. Every method here is a request that gets a reply, so notifyPacket
/// has no cases.
/// </summary>
abstract class SessionSkeleton : ISkeletonObject, ISession {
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
    return "fbebc0e174d757a7a19dbf568b9978950598cf2e";
  }

  /** this method returns version string corresponding to the IDL compiled to create this code */
  public string generatedVersion() {
    return "fbebc0e174d757a7a19dbf568b9978950598cf2e";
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
    // A session defines no notifications, so any notify packet is rejected.
    throw new Exception("internal error");
  }

  /** this method is used by the general framework and should not be called or used
    for anything else than implementing the interface */
  public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi) {
    // Each case below reads its arguments, calls the handler and writes a reply. A
    // TimeOutException becomes a plain Exception with the original as the inner exception.
    try {
      switch (methodId) {
      case SessionIds.Method.ID.heartbeat:
        heartbeatInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.getVersion:
        getVersionInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.openProject:
        openProjectInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.getData:
        getDataInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.getProcedure:
        getProcedureInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.getElementSpace:
        getElementSpaceInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.getChanged:
        getChangedInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.closeAllData:
        closeAllDataInvoke(pe, pi);
        break;
      case SessionIds.Method.ID.close:
        closeInvoke(pe, pi);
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
    pe.enterScope(SessionIds.Method.heartbeat.InArg.Names);
    pe.leaveScope();

    heartbeat();

    pi.enterScope(SessionIds.Method.heartbeat.OutArg.Names);
    pi.leaveScope();
  }

  // unmarshalling code for getVersion
  private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(SessionIds.Method.getVersion.InArg.Names);
    pe.leaveScope();

    string __result__;
    __result__ = getVersion();

    pi.enterScope(SessionIds.Method.getVersion.OutArg.Names);
    pi.insertString(SessionIds.Method.getVersion.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for openProject
  private void openProjectInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // Each default stands in for a field that extraction does not overwrite.
    string projectName = "";
    SessionOptions options = new SessionOptions();
    Status status = new Status();


    pe.enterScope(SessionIds.Method.openProject.InArg.Names);
    pe.extractString(SessionIds.Method.openProject.InArg.ID.projectName, ref projectName);
    pe.extractRecord<SessionOptions>(SessionIds.Method.openProject.InArg.ID.options, ref options);
    // Status is read from the request and returned after openProject has updated it through ref.
    pe.extractRecord<Status>(SessionIds.Method.openProject.InArg.ID.status, ref status);
    pe.leaveScope();

    openProject(projectName, options, ref status);

    pi.enterScope(SessionIds.Method.openProject.OutArg.Names);
    // Only the status goes back, because openProject returns nothing else.
    pi.insertRecord(SessionIds.Method.openProject.OutArg.ID.status, status);
    pi.leaveScope();
  }

  // unmarshalling code for getData
  private void getDataInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // Name and type are ref, so the handler may replace them, and the new values are the ones sent
    // back.
    string Name = "";
    int type = 0;
    Status status = new Status();


    pe.enterScope(SessionIds.Method.getData.InArg.Names);
    pe.extractString(SessionIds.Method.getData.InArg.ID.Name, ref Name);
    pe.extractInt(SessionIds.Method.getData.InArg.ID.type, ref type);
    pe.extractRecord<Status>(SessionIds.Method.getData.InArg.ID.status, ref status);
    pe.leaveScope();

    IData __result__;
    __result__ = getData(ref Name, ref type, ref status);

    pi.enterScope(SessionIds.Method.getData.OutArg.Names);
    pi.insertString(SessionIds.Method.getData.OutArg.ID.Name, Name);
    pi.insertInt(SessionIds.Method.getData.OutArg.ID.type, type);
    // The status is written before the IData return object, and that order matters to the reader.
    pi.insertRecord(SessionIds.Method.getData.OutArg.ID.status, status);
    pi.insertObject<IData>(SessionIds.Method.getData.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for getProcedure
  private void getProcedureInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // Name is returned as well, so the handler can report the name it actually resolved.
    string Name = "";
    Status status = new Status();


    pe.enterScope(SessionIds.Method.getProcedure.InArg.Names);
    pe.extractString(SessionIds.Method.getProcedure.InArg.ID.Name, ref Name);
    pe.extractRecord<Status>(SessionIds.Method.getProcedure.InArg.ID.status, ref status);
    pe.leaveScope();

    IProcedure __result__;
    __result__ = getProcedure(ref Name, ref status);

    pi.enterScope(SessionIds.Method.getProcedure.OutArg.Names);
    pi.insertString(SessionIds.Method.getProcedure.OutArg.ID.Name, Name);
    pi.insertRecord(SessionIds.Method.getProcedure.OutArg.ID.status, status);
    pi.insertObject<IProcedure>(SessionIds.Method.getProcedure.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for getElementSpace
  private void getElementSpaceInvoke(IPacketExtractor pe, IPacketInserter pi) {
    string elementSpaceName = "";
    // This is a remote callback object that arrives as an argument. The handler can keep it for
    // later element space notifications.
    IElementSpaceCallBack esCallBack = null;
    Status status = new Status();


    pe.enterScope(SessionIds.Method.getElementSpace.InArg.Names);
    pe.extractString(SessionIds.Method.getElementSpace.InArg.ID.elementSpaceName, ref elementSpaceName);
    pe.extractObject<IElementSpaceCallBack>(SessionIds.Method.getElementSpace.InArg.ID.esCallBack, ref esCallBack);
    pe.extractRecord<Status>(SessionIds.Method.getElementSpace.InArg.ID.status, ref status);
    pe.leaveScope();

    IElementSpace __result__;
    __result__ = getElementSpace(elementSpaceName, esCallBack, ref status);

    pi.enterScope(SessionIds.Method.getElementSpace.OutArg.Names);
    // Status is inserted before the returned element space object.
    pi.insertRecord(SessionIds.Method.getElementSpace.OutArg.ID.status, status);
    pi.insertObject<IElementSpace>(SessionIds.Method.getElementSpace.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for getChanged
  private void getChangedInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // These start out empty so that the handler gets non-null collections it can fill or replace.
    System.Collections.Generic.IList<DataChange> ChangedData = new System.Collections.Generic.List<DataChange>();
    string[] ChangedElementSpaces = new string[0];
    Status status = new Status();


    pe.enterScope(SessionIds.Method.getChanged.InArg.Names);
    pe.extractRecordSequence<DataChange>(SessionIds.Method.getChanged.InArg.ID.ChangedData, ref ChangedData);
    pe.extractStringSequence(SessionIds.Method.getChanged.InArg.ID.ChangedElementSpaces, ref ChangedElementSpaces);
    pe.extractRecord<Status>(SessionIds.Method.getChanged.InArg.ID.status, ref status);
    pe.leaveScope();

    // Both collections are ref, and whatever the handler leaves in them is what gets sent.
    getChanged(ref ChangedData, ref ChangedElementSpaces, ref status);

    pi.enterScope(SessionIds.Method.getChanged.OutArg.Names);
    // Both sequences and the status are written even when empty, so the reply layout stays fixed.
    pi.insertRecordSequence<DataChange>(SessionIds.Method.getChanged.OutArg.ID.ChangedData, ChangedData);
    pi.insertStringSequence(SessionIds.Method.getChanged.OutArg.ID.ChangedElementSpaces, ChangedElementSpaces);
    pi.insertRecord(SessionIds.Method.getChanged.OutArg.ID.status, status);
    pi.leaveScope();
  }

  // unmarshalling code for closeAllData
  private void closeAllDataInvoke(IPacketExtractor pe, IPacketInserter pi) {
    Status status = new Status();


    pe.enterScope(SessionIds.Method.closeAllData.InArg.Names);
    pe.extractRecord<Status>(SessionIds.Method.closeAllData.InArg.ID.status, ref status);
    pe.leaveScope();

    // The handler's changes to status are the only output of this call.
    closeAllData(ref status);

    pi.enterScope(SessionIds.Method.closeAllData.OutArg.Names);
    pi.insertRecord(SessionIds.Method.closeAllData.OutArg.ID.status, status);
    pi.leaveScope();
  }

  // unmarshalling code for close
  private void closeInvoke(IPacketExtractor pe, IPacketInserter pi) {
    Status status = new Status();


    pe.enterScope(SessionIds.Method.close.InArg.Names);
    pe.extractRecord<Status>(SessionIds.Method.close.InArg.ID.status, ref status);
    pe.leaveScope();

    // Closing still sends a reply carrying the final status.
    close(ref status);

    pi.enterScope(SessionIds.Method.close.OutArg.Names);
    pi.insertRecord(SessionIds.Method.close.OutArg.ID.status, status);
    pi.leaveScope();
  }
  /** abstract callback methods; implement these methods to implement this skeleton. */
  public abstract void openProject(string projectName, SessionOptions options, ref Status status);
  public abstract IData getData(ref string Name, ref int type, ref Status status);
  public abstract IProcedure getProcedure(ref string Name, ref Status status);
  public abstract IElementSpace getElementSpace(string elementSpaceName, IElementSpaceCallBack esCallBack, ref Status status);
  public abstract void getChanged(ref System.Collections.Generic.IList<DataChange> ChangedData, ref string[] ChangedElementSpaces, ref Status status);
  public abstract void closeAllData(ref Status status);
  public abstract void close(ref Status status);

  /** local object ID assigned to the callback skeleton object */
  private int m_ObjectID;
  /** skeleton object's core */
  private ICore m_Core;

  /** constructor */
  public SessionSkeleton() {
    m_ObjectID = 0;
    m_Core = null;
  }

  /** this method calls the core, so this skeleton object no longer will be called remotely */
  public void deactivate() {
    // This needs activation first, because m_Core is null before setLocalObjectId.
    m_Core.deactivate(this);
  }

  /** give access to the skeleton object's core */
  public ICore getCore() {
    return m_Core;
  }

} // class SessionSkeleton

} // namespace rapi4net.RAPI
