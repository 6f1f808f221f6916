/*
 * Receives iterator callback packets on the serving side and turns them into calls on abstract
 * handlers that a subclass implements. notifyPacket routes the four data methods to helpers that
 * read requestNr, seqNr, tuples, values and status from the input scope and then call the matching
 * abstract method, with no reply written. invokePacket routes heartbeat and getVersion: each reads
 * an empty input scope, calls the local method, and writes its output scope into the inserter. The
 * object ID and core stay 0 and null until setLocalObjectId assigns them, and deactivate and
 * hasValidObjectID depend on that.
 */
using System;
using armi4net;

namespace rapi4net.RAPI
{
internal abstract class IteratorCallBackSkeleton : ISkeletonObject , IObject, IIteratorCallBack
{
/// <summary>
/// Zero means no ID has been assigned yet, and hasValidObjectID tests for exactly that value.
/// </summary>
private int m_ObjectID;
private ICore m_Core;

// Skeleton side implementation
public abstract void onDoubleData(int requestNr, int seqNr, int[] tuples, double[] values, Status status);
public abstract void onIntData(int requestNr, int seqNr, int[] tuples, int[] values, Status status);
public abstract void onBoolData(int requestNr, int seqNr, int[] tuples, bool[] values, Status status);
public abstract void onStringData(int requestNr, int seqNr, int[] tuples, string[] values, Status status);

public void notifyPacket(int methodId, IPacketExtractor pe)
{
// Any ID other than the four data methods falls to the default and throws a plain Exception.
switch (methodId)
{
case IteratorCallBackIds.Method.ID.onDoubleData:
onDoubleDataNotify(pe);
break;
case IteratorCallBackIds.Method.ID.onIntData:
onIntDataNotify(pe);
break;
case IteratorCallBackIds.Method.ID.onBoolData:
onBoolDataNotify(pe);
break;
case IteratorCallBackIds.Method.ID.onStringData:
onStringDataNotify(pe);
break;
default:
throw new Exception("internal error");
}

}

/// <summary>
/// Handles request-reply methods only; the reply is written into pi by the matching Invoke helper.
/// </summary>
public void invokePacket(int methodId,IPacketExtractor pe,IPacketInserter pi)
{
try {
switch (methodId)
{
case IteratorCallBackIds.Method.ID.heartbeat:
heartbeatInvoke(pe,pi);
break;
case IteratorCallBackIds.Method.ID.getVersion:
getVersionInvoke(pe,pi);
break;
default:
throw new Exception("internal error");
}
} catch (TimeOutException toe) {
throw new Exception("timeout",toe);
}

}

private void heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi)
{
pe.enterScope(IteratorCallBackIds.Method.heartbeat.InArg.Names);
pe.leaveScope();

// The input scope is consumed before the call and the output scope is written after it; both are
// empty, so the reply carries no values.
heartbeat();

pi.enterScope(IteratorCallBackIds.Method.heartbeat.OutArg.Names);
pi.leaveScope();
}



private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
{
pe.enterScope(IteratorCallBackIds.Method.getVersion.InArg.Names);
pe.leaveScope();

// This reads the skeleton's own constant, so the reply always holds the same string that
// generatedVersion returns.
string returnValue = getVersion();

pi.enterScope(IteratorCallBackIds.Method.getVersion.OutArg.Names);
pi.insertString(IteratorCallBackIds.Method.getVersion.OutArg.ID.returnValue,returnValue);
pi.leaveScope();
}




private void onDoubleDataNotify(IPacketExtractor pe)
{
// These defaults reach onDoubleData for any argument the extractor does not assign: zeros, empty
// arrays and a new Status rather than null.
int requestNr=0;
int seqNr=0;
int[] tuples=new int[0];
double[] values=new double[0];
Status status=new Status();

pe.enterScope(IteratorCallBackIds.Method.onDoubleData.InArg.Names);
pe.extractInt(IteratorCallBackIds.Method.onDoubleData.InArg.ID.requestNr,ref requestNr);
pe.extractInt(IteratorCallBackIds.Method.onDoubleData.InArg.ID.seqNr,ref seqNr);
pe.extractIntSequence(IteratorCallBackIds.Method.onDoubleData.InArg.ID.tuples,ref tuples);
pe.extractDoubleSequence(IteratorCallBackIds.Method.onDoubleData.InArg.ID.values,ref values);
pe.extractRecord<Status>(IteratorCallBackIds.Method.onDoubleData.InArg.ID.status,ref status);
pe.leaveScope();

// tuples and values arrive as separate arrays, and nothing here checks that their lengths match
// before the handler runs.
onDoubleData(requestNr, seqNr, tuples, values, status);
}



private void onIntDataNotify(IPacketExtractor pe)
{
int requestNr=0;
int seqNr=0;
int[] tuples=new int[0];
int[] values=new int[0];
Status status=new Status();

pe.enterScope(IteratorCallBackIds.Method.onIntData.InArg.Names);
pe.extractInt(IteratorCallBackIds.Method.onIntData.InArg.ID.requestNr,ref requestNr);
pe.extractInt(IteratorCallBackIds.Method.onIntData.InArg.ID.seqNr,ref seqNr);
pe.extractIntSequence(IteratorCallBackIds.Method.onIntData.InArg.ID.tuples,ref tuples);
pe.extractIntSequence(IteratorCallBackIds.Method.onIntData.InArg.ID.values,ref values);
pe.extractRecord<Status>(IteratorCallBackIds.Method.onIntData.InArg.ID.status,ref status);
pe.leaveScope();

onIntData(requestNr, seqNr, tuples, values, status);
}



private void onBoolDataNotify(IPacketExtractor pe)
{
int requestNr=0;
int seqNr=0;
int[] tuples=new int[0];
bool[] values=new bool[0];
Status status=new Status();

pe.enterScope(IteratorCallBackIds.Method.onBoolData.InArg.Names);
pe.extractInt(IteratorCallBackIds.Method.onBoolData.InArg.ID.requestNr,ref requestNr);
pe.extractInt(IteratorCallBackIds.Method.onBoolData.InArg.ID.seqNr,ref seqNr);
pe.extractIntSequence(IteratorCallBackIds.Method.onBoolData.InArg.ID.tuples,ref tuples);
pe.extractBoolSequence(IteratorCallBackIds.Method.onBoolData.InArg.ID.values,ref values);
pe.extractRecord<Status>(IteratorCallBackIds.Method.onBoolData.InArg.ID.status,ref status);
pe.leaveScope();

onBoolData(requestNr, seqNr, tuples, values, status);
}



private void onStringDataNotify(IPacketExtractor pe)
{
int requestNr=0;
int seqNr=0;
int[] tuples=new int[0];
string[] values=new string[0];
Status status=new Status();

pe.enterScope(IteratorCallBackIds.Method.onStringData.InArg.Names);
pe.extractInt(IteratorCallBackIds.Method.onStringData.InArg.ID.requestNr,ref requestNr);
pe.extractInt(IteratorCallBackIds.Method.onStringData.InArg.ID.seqNr,ref seqNr);
pe.extractIntSequence(IteratorCallBackIds.Method.onStringData.InArg.ID.tuples,ref tuples);
pe.extractStringSequence(IteratorCallBackIds.Method.onStringData.InArg.ID.values,ref values);
pe.extractRecord<Status>(IteratorCallBackIds.Method.onStringData.InArg.ID.status,ref status);
pe.leaveScope();

onStringData(requestNr, seqNr, tuples, values, status);
}






/// <summary>
/// Leaves the object unregistered, with ID 0 and no core, until setLocalObjectId runs.
/// </summary>
public IteratorCallBackSkeleton(

)
{


m_ObjectID = 0;
m_Core = null;
}

public void deactivate()
{
// Calling this before setLocalObjectId throws NullReferenceException because m_Core is still null.
m_Core.deactivate(this);
}

public ICore getCore()
{
return m_Core;
}

public int getLocalObjectId()
{
return m_ObjectID;
}

public void heartbeat()
{
}

public string getVersion()
{
return "66de61c7ba200953161ef13e4cbf9eb4a1b587f0";
}

public string generatedVersion()
{
return "66de61c7ba200953161ef13e4cbf9eb4a1b587f0";
}
public bool hasSameVersion()
{
// Both strings are the same constant, so this always returns true.
return getVersion() == generatedVersion();
}

public bool refersToSameObject(IObject skeletonObject)
{
// Uses reference equality, so this is true only for this same instance; the stubs instead compare
// their remote objects.
return this == skeletonObject;
}

public bool hasValidObjectID()
{
return m_ObjectID != 0;
}

/// <summary>
/// Replaces both values together, and passing 0 as objId makes hasValidObjectID false again.
/// </summary>
public void setLocalObjectId(int objId, ICore core)
{
m_ObjectID = objId;
m_Core = core;
}
}

} // namespace rapi4net.RAPI
