/*
 * Forwards session-callback calls to a remote object through the wrapped IRemoteObject. Each
 * method creates a request, writes its arguments in a named scope, and executes it. heartbeat,
 * getVersion and serverShutdown pass completion handlers that read their reply scopes.
 * onStatusMessage passes no handler and drops timeouts, so its caller never sees one.
 */
using System;
using armi4net;

namespace rapi4net.RAPI
{
internal class SessionCallbackStub : rapi4net.RAPI.ISessionCallback
{
private IRemoteObject remoteObject;

// Proxy side implementation

public void heartbeat()
{
heartbeat_Result pCompHandler = new heartbeat_Result();

IRemoteRequest request = remoteObject.createRequest(SessionCallbackIds.Method.ID.heartbeat,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionCallbackIds.Method.heartbeat.InArg.Names);
pi.leaveScope();

request.execute();
}



public string getVersion()
{
getVersion_Result pCompHandler = new getVersion_Result();

IRemoteRequest request = remoteObject.createRequest(SessionCallbackIds.Method.ID.getVersion,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionCallbackIds.Method.getVersion.InArg.Names);
pi.leaveScope();

request.execute();

return pCompHandler.returnValue;
}



public void onStatusMessage(Status status)
{
try {

// Passing no handler means nothing reads a reply, and the empty catch below turns a timeout into a
// normal return.
IRemoteRequest request = remoteObject.createRequest(SessionCallbackIds.Method.ID.onStatusMessage,null);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionCallbackIds.Method.onStatusMessage.InArg.Names);
pi.insertRecord(SessionCallbackIds.Method.onStatusMessage.InArg.ID.status,status);
pi.leaveScope();

request.execute();
} catch (TimeOutException) {}
}



public void serverShutdown()
{
// Unlike onStatusMessage, this call passes a handler and has no catch, so a TimeOutException or
// other failure from execute reaches the caller.
serverShutdown_Result pCompHandler = new serverShutdown_Result();

IRemoteRequest request = remoteObject.createRequest(SessionCallbackIds.Method.ID.serverShutdown,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(SessionCallbackIds.Method.serverShutdown.InArg.Names);
pi.leaveScope();

request.execute();
}




public SessionCallbackStub(IRemoteObject remoteObject)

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
// A null argument or a different stub type fails inside the try, so the result is false.
SessionCallbackStub castedObject = (SessionCallbackStub) otherObject;
return remoteObject.refersToSame(castedObject.remoteObject);
} catch (Exception) {
return false;
}
}

public string generatedVersion()
{
return "6f3da30f61c3b400a117fa576ba487a6eb77b938";
}
/// <summary>
/// Needs one remote round trip, and exceptions from it are not caught here.
/// </summary>
public bool hasSameVersion()
{
// True when the remote version matches the built-in one.
return getVersion() == generatedVersion();
}



class heartbeat_Result : BaseCompletionHandler
{
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionCallbackIds.Method.heartbeat.OutArg.Names);
pe.leaveScope();
}
}



class getVersion_Result : BaseCompletionHandler
{
public string returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionCallbackIds.Method.getVersion.OutArg.Names);
pe.extractString(SessionCallbackIds.Method.getVersion.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}



class serverShutdown_Result : BaseCompletionHandler
{
public override void complete(IPacketExtractor pe)
{
pe.enterScope(SessionCallbackIds.Method.serverShutdown.OutArg.Names);
pe.leaveScope();
}
}
}

} // namespace rapi4net.RAPI
