/*
 * Client-side proxy for ISlave built the same way as MasterStub: method ids 0 to 2 map to
 * heartbeat, getVersion and terminate. Each writes an empty InArg scope and calls execute on the
 * shared IRemoteObject. Only getVersion returns data, which it reads from its handler after
 * execute returns.
 */
using System;

namespace armi4net.SlaveMaster
{
	class SlaveStub : ISlave
	{
		private class heartbeat_Result : BaseCompletionHandler
		{
			public override void complete(IPacketExtractor pe)
			{
				pe.enterScope(SlaveIds.Method.heartbeat.OutArg.Names);
				pe.leaveScope();
			}
		}

		private class getVersion_Result : BaseCompletionHandler
		{
			public string returnValue;

			public override void complete(IPacketExtractor pe)
			{
				pe.enterScope(SlaveIds.Method.getVersion.OutArg.Names);
				pe.extractString(0, ref returnValue);
				pe.leaveScope();
			}
		}

		private IRemoteObject remoteObject;

		public void heartbeat()
		{
			heartbeat_Result completionHandler = new heartbeat_Result();
			IRemoteRequest remoteRequest = remoteObject.createRequest(
					  0,
					  completionHandler);
			IPacketInserter pi = remoteRequest.getPacketInserter();
			pi.enterScope(SlaveIds.Method.heartbeat.InArg.Names);
			pi.leaveScope();
			remoteRequest.execute();
		}

		public string getVersion()
		{
			getVersion_Result completionHandler = new getVersion_Result();
			IRemoteRequest remoteRequest = remoteObject.createRequest(
					  1,
					  completionHandler);
			IPacketInserter pi = remoteRequest.getPacketInserter();
			pi.enterScope(SlaveIds.Method.getVersion.InArg.Names);
			pi.leaveScope();
			remoteRequest.execute();
			return completionHandler.returnValue;
		}

		public void terminate()
		{
			try
			{
				// No completion handler is passed, so nothing here reads a reply. A
				// TimeOutException from this request is swallowed, so terminate returns normally.
				IRemoteRequest remoteRequest = remoteObject.createRequest(
						  2,
						  null);
				IPacketInserter pi = remoteRequest.getPacketInserter();
				pi.enterScope(SlaveIds.Method.terminate.InArg.Names);
				pi.leaveScope();
				remoteRequest.execute();
			}
			catch (TimeOutException)
			{
				// thrown always during filject test
			}
		}

		public SlaveStub(IRemoteObject remoteObject)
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
			try
			{
				// A wrong type and a null argument both end in a caught exception, so the result
				// is false rather than a throw.
				SlaveStub other = (SlaveStub)otherObject;
				return remoteObject.refersToSame(other.remoteObject);
			}
			catch (Exception)
			{ // bad cast exception?
				return false;
			}
		}

		public string generatedVersion()
		{
			return "bf32435467829789d1752ca354bab6815f201f74";
		}

		public bool hasSameVersion()
		{
			// Needs a remote getVersion round trip; a null reply compares unequal to the fixed
			// generated string.
			return String.Equals(getVersion(), this.generatedVersion());
		}
	}
}
