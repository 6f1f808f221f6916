/*
 * Serves incoming calls on an object store. invokePacket maps a method id to a handler. Each
 * handler reads the inputs inside a scope on the extractor, calls the method, and writes the
 * outputs inside a scope on the inserter. getObjectId is left to subclasses, while heartbeat and
 * getVersion are answered here. setLocalObjectId supplies the id and core, which start as 0 and
 * null, so deactivate needs it called first.
 */
namespace armi4net.internals
{
	using System;
	using
		armi4net;
	using
		armi4net.binenc;
	
	
	internal abstract class ObjectStoreSkeleton: ISkeletonObject, IObject, IObjectStore
	{
		private int m_ObjectID = 0;
		private ICore m_Core = null;
		
		/// <summary>
		/// Always throws, so calls that expect no reply are not served by this skeleton.
		/// </summary>
		public void  notifyPacket(int methodId, IPacketExtractor pe)
		{
			throw new System.Exception("internal error");
		}
		
		public void  invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			try
			{
				// The cases 0, 1 and 2 equal ObjectStoreIds.Method.ID, and any other id throws.
				// Only TimeOutException is rewrapped; other exceptions pass through unchanged.
				switch (methodId)
				{
					
					case 0: 
						heartbeatInvoke(pe, pi); 
						break;
					
					case 1: 
						getVersionInvoke(pe, pi); 
						break;
					
					case 2: 
						getObjectIdInvoke(pe, pi); 
						break;
					
					default: 
						throw new System.Exception("internal error");
					
				}
			}
			catch (TimeOutException to)
			{
				throw new System.Exception("timeout", to);
			}
		}
		
		abstract public int getObjectId(System.String objectName);
		
		/// <summary>
		/// The input scope is left before getObjectId runs, so the inserter's output scope is the
		/// only one open while the result is written.
		/// </summary>
		private void  getObjectIdInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			System.String objectName = "";
			
			pe.enterScope(ObjectStoreIds.Method.getObjectId.InArg.Names);
			pe.extractString(0, ref objectName);
			pe.leaveScope();
			
			int returnValue = getObjectId(objectName);
			
			pi.enterScope(ObjectStoreIds.Method.getObjectId.OutArg.Names);
			pi.insertInt(ObjectStoreIds.Method.getObjectId.OutArg.ID.returnValue, returnValue);
			pi.leaveScope();
		}
		
		private void  getVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			// The scopes are entered and left even with no arguments, which keeps each call framed
			// the same way.
			pe.enterScope(ObjectStoreIds.Method.getVersion.InArg.Names);
			pe.leaveScope();
			
			System.String returnValue = getVersion();
			
			pi.enterScope(ObjectStoreIds.Method.getVersion.OutArg.Names);
			pi.insertString(ObjectStoreIds.Method.getVersion.OutArg.ID.returnValue, returnValue);
			pi.leaveScope();
		}
		
		private void  heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(ObjectStoreIds.Method.heartbeat.InArg.Names);
			pe.leaveScope();
			
			heartbeat();
			
			pi.enterScope(ObjectStoreIds.Method.heartbeat.OutArg.Names);
			pi.leaveScope();
		}
		
		public void  deactivate()
		{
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
		
		public void  heartbeat()
		{
			// no op
		}
		
		public System.String getVersion()
		{
			return generatedVersion();
		}
		
		public System.String generatedVersion()
		{
			return "8d77413993898bdbeb43d1e0dd872278438a1ee9";
		}
		
		/// <summary>
		/// Both calls end in the same constant, so this returns true here.
		/// </summary>
		public bool hasSameVersion()
		{
			return getVersion() == generatedVersion();
		}
		
		public bool refersToSameObject(IObject skeletonObject)
		{
			return this == skeletonObject;
		}
		
		/// <summary>
		/// 0 is the unassigned value, set only through setLocalObjectId.
		/// </summary>
		public bool hasValidObjectID()
		{
			return m_ObjectID != 0;
		}
		
		public void  setLocalObjectId(int objId, ICore core)
		{
			m_ObjectID = objId;
			m_Core = core;
		}
	}
}
