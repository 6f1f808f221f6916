/*
 * Receives remote calls for a file-retrieval service and routes each one to an abstract method
 * that a subclass implements. invokePacket maps ids 0 to 6 to private helpers. Each helper
 * extracts its arguments by position inside the input scope, calls the method, then inserts the
 * single result inside the output scope. If the method throws, no output scope is opened.
 * setLocalObjectId sets the object id and the core together, and deactivate relies on that.
 */
using System;
using armi4net;
using static proarmiapi.Api.FileRetrieverIds;

namespace proarmiapi.Api
{
	public abstract class FileRetrieverSkeleton : ISkeletonObject, IFileRetriever
	{
		/// <summary>
		/// No method of this service is one-way, so every notification id is rejected.
		/// </summary>
		public void notifyPacket(int methodId, IPacketExtractor pe)
		{
			throw new Exception("internal error");
		}

		/// <summary>
		/// Unknown ids throw "internal error". A TimeOutException is rethrown as an Exception with
		/// the message "timeout", and other exceptions propagate unchanged.
		/// </summary>
		public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi)
		{
			try
			{
				switch (methodId)
				{
				case 0:
					heartbeatInvoke(pe, pi);
					break;
				case 1:
					getVersionInvoke(pe, pi);
					break;
				case 2:
					GetSizeInvoke(pe, pi);
					break;
				case 3:
					GetNameInvoke(pe, pi);
					break;
				case 4:
					GetLocalFilePathInvoke(pe, pi);
					break;
				case 5:
					GetBytesInvoke(pe, pi);
					break;
				case 6:
					TransferCompleteInvoke(pe, pi);
					break;
				default:
					throw new Exception("internal error");
				}
			}
			catch (TimeOutException ex)
			{
				throw new Exception("timeout", ex);
			}
		}

		/// <summary>
		/// Even with no arguments, the input and output scopes are entered and left so the packet
		/// layout matches the method's argument names.
		/// </summary>
		private void heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.heartbeat.InArg.Names);
			pe.leaveScope();
			heartbeat();
			pi.enterScope(Method.heartbeat.OutArg.Names);
			pi.leaveScope();
		}

		private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.getVersion.InArg.Names);
			pe.leaveScope();
			string version = getVersion();
			pi.enterScope(Method.getVersion.OutArg.Names);
			pi.insertString(0, version);
			pi.leaveScope();
		}

		private void GetSizeInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.GetSize.InArg.Names);
			pe.leaveScope();
			int result = GetSize();
			pi.enterScope(Method.GetSize.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		private void GetNameInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.GetName.InArg.Names);
			pe.leaveScope();
			string result = GetName();
			pi.enterScope(Method.GetName.OutArg.Names);
			pi.insertString(0, result);
			pi.leaveScope();
		}

		private void GetLocalFilePathInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			pe.enterScope(Method.GetLocalFilePath.InArg.Names);
			pe.leaveScope();
			string result = GetLocalFilePath();
			pi.enterScope(Method.GetLocalFilePath.OutArg.Names);
			pi.insertString(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Offset is read at position 0 and size at position 1, then both are passed to GetBytes
		/// exactly as received, so any range rule is the subclass's. The returned array is written
		/// as a byte sequence at position 0.
		/// </summary>
		private void GetBytesInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			int offset = 0;
			int size = 0;
			pe.enterScope(Method.GetBytes.InArg.Names);
			pe.extractInt(0, ref offset);
			pe.extractInt(1, ref size);
			pe.leaveScope();
			byte[] result = GetBytes(offset, size);
			pi.enterScope(Method.GetBytes.OutArg.Names);
			pi.insertByteSequence(0, result);
			pi.leaveScope();
		}

		/// <summary>
		/// Status defaults to 0 only to satisfy ref; the extracted value replaces it before
		/// TransferComplete is called.
		/// </summary>
		private void TransferCompleteInvoke(IPacketExtractor pe, IPacketInserter pi)
		{
			int status = 0;
			pe.enterScope(Method.TransferComplete.InArg.Names);
			pe.extractInt(0, ref status);
			pe.leaveScope();
			int result = TransferComplete(status);
			pi.enterScope(Method.TransferComplete.OutArg.Names);
			pi.insertInt(0, result);
			pi.leaveScope();
		}

		public abstract int GetSize();

		public abstract string GetName();

		public abstract string GetLocalFilePath();

		public abstract byte[] GetBytes(int offset, int size);

		public abstract int TransferComplete(int status);

		/// <summary>
		/// Stays 0 until setLocalObjectId assigns an id, which is why hasValidObjectID tests
		/// against 0.
		/// </summary>
		private int m_ObjectID;

		private ICore m_Core;

		public FileRetrieverSkeleton()
		{
			m_ObjectID = 0;
			m_Core = null;
		}

		/// <summary>
		/// Throws NullReferenceException if setLocalObjectId has not stored a core yet.
		/// </summary>
		public void deactivate()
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

		public void heartbeat()
		{
		}

		public string getVersion()
		{
			return "a6bb3298eb047b5ad970e3e2dad6205512874bf1";
		}

		public string generatedVersion()
		{
			return "a6bb3298eb047b5ad970e3e2dad6205512874bf1";
		}

		/// <summary>
		/// getVersion and generatedVersion return identical literals here, so this yields true.
		/// </summary>
		public bool hasSameVersion()
		{
			return getVersion() == generatedVersion();
		}

		public bool refersToSameObject(IObject skeletonObject)
		{
			return this == skeletonObject;
		}

		public bool hasValidObjectID()
		{
			return m_ObjectID != 0;
		}

		/// <summary>
		/// Sets both fields in one step, so the id and the core are always assigned together.
		/// </summary>
		public void setLocalObjectId(int objId, ICore core)
		{
			m_ObjectID = objId;
			m_Core = core;
		}
	}
}
