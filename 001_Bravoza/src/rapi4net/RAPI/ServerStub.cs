/*
 * Forwards server calls to a remote object through the wrapped IRemoteObject. Each method builds a
 * request, writes its arguments in a named scope, executes it, and reads any reply through a
 * nested completion handler. createSession sends the API version string, a callback object and the
 * caller's status. It returns the session object and the status that createSession_Result extracts
 * from the reply.
 */
using System;
using armi4net;

namespace rapi4net.RAPI
{
internal class ServerStub : rapi4net.RAPI.IServer
{
private IRemoteObject remoteObject;

// Proxy side implementation

public void heartbeat()
{
heartbeat_Result pCompHandler = new heartbeat_Result();

IRemoteRequest request = remoteObject.createRequest(ServerIds.Method.ID.heartbeat,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ServerIds.Method.heartbeat.InArg.Names);
pi.leaveScope();

request.execute();
}



public string getVersion()
{
getVersion_Result pCompHandler = new getVersion_Result();

IRemoteRequest request = remoteObject.createRequest(ServerIds.Method.ID.getVersion,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ServerIds.Method.getVersion.InArg.Names);
pi.leaveScope();

request.execute();

return pCompHandler.returnValue;
}



public ISession createSession(string apiVersion, ISessionCallback callback, ref Status status)
{
// The handler is seeded with the caller's status. If the reply leaves that field unassigned, the
// caller gets its own value back through ref.
createSession_Result pCompHandler = new createSession_Result();pCompHandler.status = status;

IRemoteRequest request = remoteObject.createRequest(ServerIds.Method.ID.createSession,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ServerIds.Method.createSession.InArg.Names);
pi.insertString(ServerIds.Method.createSession.InArg.ID.apiVersion,apiVersion);
// The callback goes out as an object reference through insertObject, and the session comes back
// the same way through extractObject.
pi.insertObject<ISessionCallback>(ServerIds.Method.createSession.InArg.ID.callback,callback);
pi.insertRecord(ServerIds.Method.createSession.InArg.ID.status,status);
pi.leaveScope();

request.execute();

// Both values come from the same reply: status is written back first, then the session object is
// returned, which is null if the reply never assigned it.
status = pCompHandler.status;
return pCompHandler.returnValue;
}




public ServerStub(IRemoteObject remoteObject)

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
ServerStub castedObject = (ServerStub) otherObject;
// A null argument or any type other than ServerStub throws inside the try, and the catch returns
// false.
return remoteObject.refersToSame(castedObject.remoteObject);
} catch (Exception) {
return false;
}
}

public string generatedVersion()
{
return "f0f0e164b7f345f06af6264ff4b1d00873d189d8";
}
/// <summary>
/// One remote getVersion round trip, with no exception handling of its own.
/// </summary>
public bool hasSameVersion()
{
// True means the server and client versions match.
return getVersion() == generatedVersion();
}



class heartbeat_Result : BaseCompletionHandler
{
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ServerIds.Method.heartbeat.OutArg.Names);
pe.leaveScope();
}
}



class getVersion_Result : BaseCompletionHandler
{
public string returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ServerIds.Method.getVersion.OutArg.Names);
pe.extractString(ServerIds.Method.getVersion.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}



class createSession_Result : BaseCompletionHandler
{
public Status status;
public ISession returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ServerIds.Method.createSession.OutArg.Names);
pe.extractRecord<Status>(ServerIds.Method.createSession.OutArg.ID.status,ref status);
pe.extractObject<ISession>(ServerIds.Method.createSession.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}
}

} // namespace rapi4net.RAPI
