/*
 * Forwards element-space calls to a remote object through the wrapped IRemoteObject. Each method
 * creates a request, writes its arguments in a named scope, and then executes it. heartbeat and
 * getVersion pass nested completion handlers so their reply scope is read back, and getVersion
 * returns the string that getVersion_Result extracts. getLabels and sendNewLabels pass no handler
 * and swallow timeouts, so their caller gets neither a result nor a timeout error.
 */
using System;
using armi4net;

namespace rapi4net.RAPI
{
internal class ElementSpaceStub : rapi4net.RAPI.IElementSpace
{
private IRemoteObject remoteObject;

// Proxy side implementation

public void heartbeat()
{
heartbeat_Result pCompHandler = new heartbeat_Result();

IRemoteRequest request = remoteObject.createRequest(ElementSpaceIds.Method.ID.heartbeat,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceIds.Method.heartbeat.InArg.Names);
pi.leaveScope();

request.execute();
}



public string getVersion()
{
getVersion_Result pCompHandler = new getVersion_Result();

IRemoteRequest request = remoteObject.createRequest(ElementSpaceIds.Method.ID.getVersion,pCompHandler);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceIds.Method.getVersion.InArg.Names);
pi.leaveScope();

request.execute();

// This stays null if the reply's complete step never assigned returnValue.
return pCompHandler.returnValue;
}



public void getLabels(int requestNr)
{
try {

// With no completion handler, the caller can only learn the labels by some other route; this
// method returns nothing from the remote side.
IRemoteRequest request = remoteObject.createRequest(ElementSpaceIds.Method.ID.getLabels,null);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceIds.Method.getLabels.InArg.Names);
pi.insertInt(ElementSpaceIds.Method.getLabels.InArg.ID.requestNr,requestNr);
pi.leaveScope();

// Together with the empty catch, a timeout here is silently dropped and the method returns
// normally.
request.execute();
} catch (TimeOutException) {}
}



public void sendNewLabels(int requestNr, string[] labels)
{
try {

IRemoteRequest request = remoteObject.createRequest(ElementSpaceIds.Method.ID.sendNewLabels,null);
IPacketInserter pi = request.getPacketInserter();
pi.enterScope(ElementSpaceIds.Method.sendNewLabels.InArg.Names);
pi.insertInt(ElementSpaceIds.Method.sendNewLabels.InArg.ID.requestNr,requestNr);
pi.insertStringSequence(ElementSpaceIds.Method.sendNewLabels.InArg.ID.labels,labels);
pi.leaveScope();

request.execute();
} catch (TimeOutException) {}
}




public ElementSpaceStub(IRemoteObject remoteObject)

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
// Any object that is not an ElementSpaceStub, including null, throws inside the try and yields
// false.
ElementSpaceStub castedObject = (ElementSpaceStub) otherObject;
return remoteObject.refersToSame(castedObject.remoteObject);
} catch (Exception) {
return false;
}
}

public string generatedVersion()
{
return "a3c71aeb3ba6f8fc81b3e66454d8340aef18ec0d";
}
/// <summary>
/// Costs one remote getVersion call, and any exception from that call propagates to the caller.
/// </summary>
public bool hasSameVersion()
{
// True means the two version strings match.
return getVersion() == generatedVersion();
}



class heartbeat_Result : BaseCompletionHandler
{
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ElementSpaceIds.Method.heartbeat.OutArg.Names);
pe.leaveScope();
}
}



class getVersion_Result : BaseCompletionHandler
{
public string returnValue;
public override void complete(IPacketExtractor pe)
{
pe.enterScope(ElementSpaceIds.Method.getVersion.OutArg.Names);
pe.extractString(ElementSpaceIds.Method.getVersion.OutArg.ID.returnValue,ref returnValue);
pe.leaveScope();
}
}
}

} // namespace rapi4net.RAPI
