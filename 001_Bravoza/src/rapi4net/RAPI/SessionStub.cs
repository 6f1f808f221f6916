/*
 * Forwards session calls to a remote object through the wrapped IRemoteObject. Each method builds
 * a request, writes its arguments inside a named input scope, executes it, and reads the reply
 * through a nested completion handler. Every ref parameter is copied into the handler before
 * sending and copied back after execute, so a value the reply does not assign comes back
 * unchanged. IData, IProcedure and IElementSpace results arrive through extractObject. None of
 * these methods catch exceptions from execute.
 */
using System;
using System.Collections;
using armi4net;

namespace rapi4net.RAPI
{
internal class SessionStub : rapi4net.RAPI.ISession
{
private IRemoteObject remoteObject;

// Proxy side implementation

public void heartbeat()
{
heartbeat_Result pCompHandler = new heartbeat_Result();

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.heartbeat,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.heartbeat.InArg.Names);
pi.leaveScope();

request.execute();
}



public string getVersion()
{
getVersion_Result pCompHandler = new getVersion_Result();

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.getVersion,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.getVersion.InArg.Names);
pi.leaveScope();

request.execute();

return pCompHandler.returnValue;
}



public void openProject(string projectName, SessionOptions options, ref Status status)
{
// Seeding status lets the caller's value survive if the reply leaves it unassigned. options is
// only sent and never read back.
openProject_Result pCompHandler = new openProject_Result();pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.openProject,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.openProject.InArg.Names);
pi.insertString(SessionIds.Method.openProject.InArg.ID.projectName,projectName);
pi.insertRecord(SessionIds.Method.openProject.InArg.ID.options,options);
pi.insertRecord(SessionIds.Method.openProject.InArg.ID.status,status);
pi.leaveScope();

request.execute();

status = pCompHandler.status;
}



public IData getData(ref string Name, ref int type, ref Status status)
{
// Name, type and status are seeded, sent and later replaced from the handler. After the call they
// hold what the reply carried, or the caller's own values where the reply assigned nothing.
getData_Result pCompHandler = new getData_Result();pCompHandler.Name=Name;pCompHandler.type=type;pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.getData,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.getData.InArg.Names);
pi.insertString(SessionIds.Method.getData.InArg.ID.Name,Name);
pi.insertInt(SessionIds.Method.getData.InArg.ID.type,type);
pi.insertRecord(SessionIds.Method.getData.InArg.ID.status,status);
pi.leaveScope();

request.execute();

// The write-backs happen only after execute returns, so if execute throws, the caller's ref
// variables keep their original values.
Name = pCompHandler.Name;
type = pCompHandler.type;
status = pCompHandler.status;
return pCompHandler.returnValue;
}



public IProcedure getProcedure(ref string Name, ref Status status)
{
// Name and status act as both input and output, just as in getData, but no type argument is
// involved.
getProcedure_Result pCompHandler = new getProcedure_Result();pCompHandler.Name=Name;pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.getProcedure,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.getProcedure.InArg.Names);
pi.insertString(SessionIds.Method.getProcedure.InArg.ID.Name,Name);
pi.insertRecord(SessionIds.Method.getProcedure.InArg.ID.status,status);
pi.leaveScope();

request.execute();

Name = pCompHandler.Name;
status = pCompHandler.status;
return pCompHandler.returnValue;
}



public IElementSpace getElementSpace(string elementSpaceName, IElementSpaceCallBack esCallBack, ref Status status)
{
getElementSpace_Result pCompHandler = new getElementSpace_Result();pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.getElementSpace,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.getElementSpace.InArg.Names);
pi.insertString(SessionIds.Method.getElementSpace.InArg.ID.elementSpaceName,elementSpaceName);
// The callback is sent as an object reference, and the returned element space arrives as one
// through extractObject in the handler.
pi.insertObject<IElementSpaceCallBack>(SessionIds.Method.getElementSpace.InArg.ID.esCallBack,esCallBack);
pi.insertRecord(SessionIds.Method.getElementSpace.InArg.ID.status,status);
pi.leaveScope();

request.execute();

status = pCompHandler.status;
return pCompHandler.returnValue;
}



public void getChanged(ref System.Collections.Generic.IList<DataChange> ChangedData, ref string[] ChangedElementSpaces, ref Status status)
{
// Both collections and status are seeded into the handler and sent. ChangedData goes out as a
// record sequence of DataChange and ChangedElementSpaces as a string sequence.
getChanged_Result pCompHandler = new getChanged_Result();pCompHandler.ChangedData=ChangedData;pCompHandler.ChangedElementSpaces=ChangedElementSpaces;pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.getChanged,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.getChanged.InArg.Names);
pi.insertRecordSequence<DataChange>(SessionIds.Method.getChanged.InArg.ID.ChangedData,ChangedData);
pi.insertStringSequence(SessionIds.Method.getChanged.InArg.ID.ChangedElementSpaces,ChangedElementSpaces);
pi.insertRecord(SessionIds.Method.getChanged.OutArg.ID.status,status);
pi.leaveScope();

request.execute();

// After this, the caller's variables refer to whatever the handler holds, which can be collections
// read from the reply rather than the ones passed in.
ChangedData = pCompHandler.ChangedData;
ChangedElementSpaces = pCompHandler.ChangedElementSpaces;
status = pCompHandler.status;
}



public void closeAllData(ref Status status)
{
// closeAllData and close send only the status record and return its updated value through ref.
closeAllData_Result pCompHandler = new closeAllData_Result();pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.closeAllData,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.closeAllData.InArg.Names);
pi.insertRecord(SessionIds.Method.closeAllData.OutArg.ID.status,status);
pi.leaveScope();

request.execute();

status = pCompHandler.status;
}



public void close(ref Status status)
{
close_Result pCompHandler = new close_Result();pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(SessionIds.Method.ID.close,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionIds.Method.close.InArg.Names);
pi.insertRecord(SessionIds.Method.close.OutArg.ID.status,status);
pi.leaveScope();

request.execute();

status = pCompHandler.status;
}




public SessionStub(IRemoteObject remoteObject)

{
this.remoteObject = remoteObject;
}

public IRemoteObject getRemoteObject()
{
return remoteObject;
}

public int getLocalObjectId()
{
return remoteObject.getLocalObjectId();
}

public bool refersToSameObject(IObject otherObject)
{
try {
// A null argument or any type other than SessionStub throws inside the try, and the catch returns
// false.
SessionStub castedObject = (SessionStub) otherObject;
return remoteObject.refersToSame(castedObject.remoteObject);
} catch (Exception) {
return false;
}
}

public string generatedVersion()
{
return "fbebc0e174d757a7a19dbf568b9978950598cf2e";
}
/// <summary>
/// Makes one remote getVersion call, and any exception from it propagates.
/// </summary>
public bool hasSameVersion()
{
// True when the two versions match.
return getVersion() == generatedVersion();
}



class heartbeat_Result : BaseCompletionHandler
{
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.heartbeat.OutArg.Names);
pe.leaveScope();
}
}



class getVersion_Result : BaseCompletionHandler
{
public string returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.getVersion.OutArg.Names);
pe.extractString(SessionIds.Method.getVersion.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}



class openProject_Result : BaseCompletionHandler
{
public Status status;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.openProject.OutArg.Names);
pe.extractRecord<Status>(SessionIds.Method.openProject.OutArg.ID.status,ref status);
pe.leaveScope();
}
}



/// <summary>
/// getData seeds Name, type and status, and complete overwrites those it extracts. returnValue
/// starts null and is set only by extractObject.
/// </summary>
class getData_Result : BaseCompletionHandler
{
public string Name;
public int type;
public Status status;
public IData returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.getData.OutArg.Names);
pe.extractString(SessionIds.Method.getData.OutArg.ID.Name,ref Name);
pe.extractInt(SessionIds.Method.getData.OutArg.ID.type,ref type);
pe.extractRecord<Status>(SessionIds.Method.getData.OutArg.ID.status,ref status);
pe.extractObject<IData>(SessionIds.Method.getData.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}



class getProcedure_Result : BaseCompletionHandler
{
public string Name;
public Status status;
public IProcedure returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.getProcedure.OutArg.Names);
pe.extractString(SessionIds.Method.getProcedure.OutArg.ID.Name,ref Name);
pe.extractRecord<Status>(SessionIds.Method.getProcedure.OutArg.ID.status,ref status);
pe.extractObject<IProcedure>(SessionIds.Method.getProcedure.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}



class getElementSpace_Result : BaseCompletionHandler
{
public Status status;
public IElementSpace returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.getElementSpace.OutArg.Names);
pe.extractRecord<Status>(SessionIds.Method.getElementSpace.OutArg.ID.status,ref status);
pe.extractObject<IElementSpace>(SessionIds.Method.getElementSpace.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}



/// <summary>
/// getChanged seeds these fields with the caller's collections. complete then reads both sequences
/// and status from the reply scope.
/// </summary>
class getChanged_Result : BaseCompletionHandler
{
public System.Collections.Generic.IList<DataChange> ChangedData;
public string[] ChangedElementSpaces;
public Status status;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.getChanged.OutArg.Names);
// The field is passed by ref, so the extractor can replace the list the caller supplied instead of
// filling it in place.
pe.extractRecordSequence<DataChange>(SessionIds.Method.getChanged.OutArg.ID.ChangedData,ref ChangedData);
pe.extractStringSequence(SessionIds.Method.getChanged.OutArg.ID.ChangedElementSpaces,ref ChangedElementSpaces);
pe.extractRecord<Status>(SessionIds.Method.getChanged.OutArg.ID.status,ref status);
pe.leaveScope();
}
}



class closeAllData_Result : BaseCompletionHandler
{
public Status status;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.closeAllData.OutArg.Names);
pe.extractRecord<Status>(SessionIds.Method.closeAllData.OutArg.ID.status,ref status);
pe.leaveScope();
}
}



class close_Result : BaseCompletionHandler
{
public Status status;
/// <summary>
/// The reply scope for close holds only the status record, which close then copies back to its
/// caller.
/// </summary>
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionIds.Method.close.OutArg.Names);
pe.extractRecord<Status>(SessionIds.Method.close.OutArg.ID.status,ref status);
pe.leaveScope();
}
}
}

} // namespace rapi4net.RAPI
