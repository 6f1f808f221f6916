using System;

using armi4net;

namespace rapi4net.RAPI {

/// <summary>
/// Server-side dispatch base for a procedure. Requests that need a reply go through invokePacket
/// and notifications go through notifyPacket. Subclasses supply the abstract handlers.
/// </summary>
abstract class ProcedureSkeleton : ISkeletonObject, IProcedure {
  /** returns the local object ID of this skeleton object, or zero if no valid local
    object ID has been assigned yet. */
  public int getLocalObjectId() {
    // Zero means the object has not been activated yet, because the constructor sets zero and only
    // setLocalObjectId changes it.
    return m_ObjectID;
  }

  /** this method implements heartbeats, it does not do
    anything, but ensures that the remote side still is reachable */
  public void heartbeat() {
  }

  /** this method returns the version string corresponding to the IDL compiled to create this code */
  public string getVersion() {
    return "df961b9e39484bb4c087f21751f90146dc6e98d8";
  }

  /** this method returns version string corresponding to the IDL compiled to create this code */
  public string generatedVersion() {
    return "df961b9e39484bb4c087f21751f90146dc6e98d8";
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
    // Zero is reserved as "not yet assigned", so an activation must never hand out zero as an
    // object ID.
    return (m_ObjectID != 0);
  }

  /** this method is called during activation of a skeleton object. You should not
    call this method yourself. */
  public void setLocalObjectId(int objId, ICore core) {
    // The ID and the core are stored together, and deactivate and getCore rely on the core set
    // here.
    m_ObjectID = objId;
    m_Core = core;
  }

  /** notifies that a packet has arrived that corresponds to a notify method. */
  public void notifyPacket(int methodId, IPacketExtractor pe) {
    // Notifications send no reply, so the peer never sees a handler's result or exception.
    switch (methodId) {
    case ProcedureIds.Method.ID.run:
      runNotify(pe);
      break;
    case ProcedureIds.Method.ID.cancelRun:
      cancelRunNotify(pe);
      break;
    case ProcedureIds.Method.ID.close:
      closeNotify(pe);
      break;
    default:
      // Any method ID without a case here is rejected rather than ignored.
      throw new Exception("internal error");
    }
  }

  /** this method is used by the general framework and should not be called or used
    for anything else than implementing the interface */
  public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi) {
    // Only TimeOutException is rewrapped, with the original kept as the inner exception. Every
    // other exception reaches the framework unchanged.
    try {
      switch (methodId) {
      case ProcedureIds.Method.ID.heartbeat:
        heartbeatInvoke(pe, pi);
        break;
      case ProcedureIds.Method.ID.getVersion:
        getVersionInvoke(pe, pi);
        break;
      case ProcedureIds.Method.ID.initProcedure:
        initProcedureInvoke(pe, pi);
        break;
      case ProcedureIds.Method.ID.getArgument:
        getArgumentInvoke(pe, pi);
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
    // Even an empty argument list is read inside its own scope, so the extractor stays in step
    // with the packet layout.
    pe.enterScope(ProcedureIds.Method.heartbeat.InArg.Names);
    pe.leaveScope();

    heartbeat();

    // An empty reply scope is still written so the caller gets an answer that confirms the peer is
    // reachable.
    pi.enterScope(ProcedureIds.Method.heartbeat.OutArg.Names);
    pi.leaveScope();
  }

  // unmarshalling code for getVersion
  private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi) {
    pe.enterScope(ProcedureIds.Method.getVersion.InArg.Names);
    pe.leaveScope();

    string __result__;
    __result__ = getVersion();

    pi.enterScope(ProcedureIds.Method.getVersion.OutArg.Names);
    pi.insertString(ProcedureIds.Method.getVersion.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for initProcedure
  private void initProcedureInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // These defaults are what the handler receives when a field is not filled in by extraction.
    IProcedureCallBack idCallBack = null;
    Status status = new Status();


    pe.enterScope(ProcedureIds.Method.initProcedure.InArg.Names);
    pe.extractObject<IProcedureCallBack>(ProcedureIds.Method.initProcedure.InArg.ID.idCallBack, ref idCallBack);
    // Status comes in with the request and goes back out, so the handler can read and update the
    // record it was given.
    pe.extractRecord<Status>(ProcedureIds.Method.initProcedure.InArg.ID.status, ref status);
    pe.leaveScope();

    int __result__;
    __result__ = initProcedure(idCallBack, ref status);

    pi.enterScope(ProcedureIds.Method.initProcedure.OutArg.Names);
    // The updated status is written before the return value, and that order is part of the reply
    // layout.
    pi.insertRecord(ProcedureIds.Method.initProcedure.OutArg.ID.status, status);
    pi.insertInt(ProcedureIds.Method.initProcedure.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for getArgument
  private void getArgumentInvoke(IPacketExtractor pe, IPacketInserter pi) {
    // type, name and status travel in both directions. They are read from the request and written
    // back after the handler has changed them through ref.
    int index = 0;
    int type = 0;
    string name = "";
    Status status = new Status();


    pe.enterScope(ProcedureIds.Method.getArgument.InArg.Names);
    pe.extractInt(ProcedureIds.Method.getArgument.InArg.ID.index, ref index);
    pe.extractInt(ProcedureIds.Method.getArgument.InArg.ID.type, ref type);
    pe.extractString(ProcedureIds.Method.getArgument.InArg.ID.name, ref name);
    pe.extractRecord<Status>(ProcedureIds.Method.getArgument.InArg.ID.status, ref status);
    pe.leaveScope();

    IData __result__;
    __result__ = getArgument(index, ref type, ref name, ref status);

    pi.enterScope(ProcedureIds.Method.getArgument.OutArg.Names);
    // The ref outputs are inserted first and the returned IData object last.
    pi.insertInt(ProcedureIds.Method.getArgument.OutArg.ID.type, type);
    pi.insertString(ProcedureIds.Method.getArgument.OutArg.ID.name, name);
    pi.insertRecord(ProcedureIds.Method.getArgument.OutArg.ID.status, status);
    pi.insertObject<IData>(ProcedureIds.Method.getArgument.OutArg.ID.returnValue, __result__);
    pi.leaveScope();
  }

  // unmarshalling code for run
  private void runNotify(IPacketExtractor pe) {
    int requestNr = 0;
    // An empty array is the starting value, so the handler still gets a non-null sequence if
    // nothing is extracted into it.
    string[] arguments = new string[0];


    pe.enterScope(ProcedureIds.Method.run.InArg.Names);
    pe.extractInt(ProcedureIds.Method.run.InArg.ID.requestNr, ref requestNr);
    pe.extractStringSequence(ProcedureIds.Method.run.InArg.ID.arguments, ref arguments);
    pe.leaveScope();

    // The run request is a notification, so the handler must report results by other means, using
    // requestNr to match them up.
    run(requestNr, arguments);
  }

  // unmarshalling code for cancelRun
  private void cancelRunNotify(IPacketExtractor pe) {
    pe.enterScope(ProcedureIds.Method.cancelRun.InArg.Names);
    pe.leaveScope();

    cancelRun();
  }

  // unmarshalling code for close
  private void closeNotify(IPacketExtractor pe) {
    pe.enterScope(ProcedureIds.Method.close.InArg.Names);
    pe.leaveScope();

    close();
  }
  /** abstract callback methods; implement these methods to implement this skeleton. */
  public abstract int initProcedure(IProcedureCallBack idCallBack, ref Status status);
  public abstract IData getArgument(int index, ref int type, ref string name, ref Status status);
  public abstract void run(int requestNr, string[] arguments);
  public abstract void cancelRun();
  public abstract void close();

  /** local object ID assigned to the callback skeleton object */
  private int m_ObjectID;
  /** skeleton object's core */
  private ICore m_Core;

  /** constructor */
  public ProcedureSkeleton() {
    m_ObjectID = 0;
    m_Core = null;
  }

  /** this method calls the core, so this skeleton object no longer will be called remotely */
  public void deactivate() {
    // This requires a prior setLocalObjectId. Before activation m_Core is null, and the call
    // throws NullReferenceException.
    m_Core.deactivate(this);
  }

  /** give access to the skeleton object's core */
  public ICore getCore() {
    return m_Core;
  }

} // class ProcedureSkeleton

} // namespace rapi4net.RAPI
