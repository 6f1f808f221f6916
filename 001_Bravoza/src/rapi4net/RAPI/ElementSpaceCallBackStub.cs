/*
 * Forwards element-space callback calls to a remote object held in the wrapped IRemoteObject. Each
 * public method creates a request, writes its arguments inside a named scope with the packet
 * inserter, and then executes the request. heartbeat and getVersion pass a nested completion
 * handler whose complete method reads the reply scope, and getVersion returns the string that
 * handler stored. onElementNames and newElementNumbers pass no handler and swallow
 * TimeOutException, so their callers never see a timeout.
 */
using System;
using armi4net;

namespace rapi4net.RAPI
{
internal class ElementSpaceCallBackStub : rapi4net.RAPI.IElementSpaceCallBack
{
/// <summary>
/// Set once by the constructor and used by every remote call. If it is null, each call throws
/// NullReferenceException at createRequest.
/// </summary>
private IRemoteObject remoteObject;

// Proxy side implementation

public void heartbeat()
{
// The handler carries no data and only reads the empty reply scope, so heartbeat returns as soon
// as execute returns.
heartbeat_Result pCompHandler = new heartbeat_Result();

IRemoteRequest request = remoteObject.createRequest(ElementSpaceCallBackIds.Method.ID.heartbeat,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceCallBackIds.Method.heartbeat.InArg.Names);
pi.leaveScope();

request.execute();
}



public string getVersion()
{
getVersion_Result pCompHandler = new getVersion_Result();

IRemoteRequest request = remoteObject.createRequest(ElementSpaceCallBackIds.Method.ID.getVersion,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceCallBackIds.Method.getVersion.InArg.Names);
pi.leaveScope();

request.execute();

// This field was filled by getVersion_Result.complete from the reply. It stays null, the field
// default, if complete never assigned it.
return pCompHandler.returnValue;
}



public void onElementNames(int requestNr, int totalLength, int offset, string[] names, Status status)
{
try {

// The handler is null, so nothing reads a reply for this call.
IRemoteRequest request = remoteObject.createRequest(ElementSpaceCallBackIds.Method.ID.onElementNames,null);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceCallBackIds.Method.onElementNames.InArg.Names);
pi.insertInt(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.requestNr,requestNr);
pi.insertInt(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.totalLength,totalLength);
pi.insertInt(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.offset,offset);
pi.insertStringSequence(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.names,names);
pi.insertRecord(ElementSpaceCallBackIds.Method.onElementNames.InArg.ID.status,status);
pi.leaveScope();

// A TimeOutException from execute is caught and dropped below, so this method returns normally on
// a timeout.
request.execute();
} catch (TimeOutException) {}
}



public void newElementNumbers(int requestNr, int[] nrs, Status status)
{
try {

IRemoteRequest request = remoteObject.createRequest(ElementSpaceCallBackIds.Method.ID.newElementNumbers,null);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.Names);
pi.insertInt(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.ID.requestNr,requestNr);
pi.insertIntSequence(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.ID.nrs,nrs);
pi.insertRecord(ElementSpaceCallBackIds.Method.newElementNumbers.InArg.ID.status,status);
pi.leaveScope();

request.execute();
} catch (TimeOutException) {}
}




public ElementSpaceCallBackStub(IRemoteObject remoteObject)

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
// A null argument passes the cast and then throws on the field access, and any other type throws
// InvalidCastException. Both cases land in the catch and return false.
ElementSpaceCallBackStub castedObject = (ElementSpaceCallBackStub) otherObject;
return remoteObject.refersToSame(castedObject.remoteObject);
} catch (Exception) {
return false;
}
}

public string generatedVersion()
{
return "5fb9c88039677b45444692925780d8eb477e381b";
}
/// <summary>
/// Makes one remote round trip through getVersion, and nothing here catches an exception from that
/// request.
/// </summary>
public bool hasSameVersion()
{
// True when the server's version string matches the one built in.
return getVersion() == generatedVersion();
}



class heartbeat_Result : BaseCompletionHandler
{
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ElementSpaceCallBackIds.Method.heartbeat.OutArg.Names);
pe.leaveScope();
}
}



class getVersion_Result : BaseCompletionHandler
{
public string returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ElementSpaceCallBackIds.Method.getVersion.OutArg.Names);
pe.extractString(ElementSpaceCallBackIds.Method.getVersion.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}
}

} // namespace rapi4net.RAPI
