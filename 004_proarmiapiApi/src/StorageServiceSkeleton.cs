/*
 * Declares the remote storage contract and an abstract server-side base that answers calls made
 * through it. Each incoming call arrives at invokePacket with a method ID, and a switch picks a
 * private Invoke helper. The helper reads the arguments from the IPacketExtractor inside a scope
 * named by the method's InArg names, calls the abstract method a subclass supplies, and writes the
 * result into the IPacketInserter inside the OutArg scope. StorageServiceIds holds the numbers and
 * names that the dispatch relies on. setLocalObjectId stores the object ID and core, which
 * deactivate, getCore and hasValidObjectID then use.
 */
using System;
using armi4net;

namespace proarmiapi.Api
{
	#region CSharpCodeGenerator generated code

	public interface IStorageService : IObject
	{
		string generatedVersion();

		bool hasSameVersion();

		/// <summary>
		/// Five of the six storage operations start with ticket, path and label. GetObjectVersion
		/// is the exception and takes an id string instead.
		/// </summary>
		BucketInfo GetBucketInfo(String ticket, String[] path, String label);

		int DeleteObjectAllVersions(String ticket, String[] path, String label);

		ObjectInfo GetObjectInfo(String ticket, String[] path, String label);

		/// <summary>
		/// The result is an IFileRetriever object rather than a byte array, so the content is
		/// reached through that object's own methods, such as GetBytes.
		/// </summary>
		IFileRetriever GetObjectVersion(String ticket, String id);

		String CreateBucket(String ticket, String[] path, String label);

		/// <summary>
		/// The file content is supplied as an IFileRetriever object, not as a byte array argument.
		/// fileName is passed separately as a string.
		/// </summary>
		String PutObjectVersion(String ticket, String[] path, String label, String fileName, IFileRetriever retriever);

	}

	internal class StorageServiceIds
	{
		public class Method
		{
			/// <summary>
			/// The position in this array equals the value in Method.ID. invokePacket switches on
			/// these IDs, so adding or reordering a method requires changing Names, ID and the
			/// switch together.
			/// </summary>
			public static String[] Names = {
				"heartbeat",
				"getVersion",
				"GetBucketInfo",
				"DeleteObjectAllVersions",
				"GetObjectInfo",
				"GetObjectVersion",
				"CreateBucket",
				"PutObjectVersion"
			};
			public class heartbeat
			{
				public class InArg
				{
					public static String[] Names = {
						};
					}
				public class OutArg
				{
					public static String[] Names = {
						};
					}
				}
			public class getVersion
			{
				public class InArg
				{
					public static String[] Names = {
						};
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class GetBucketInfo
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"path",
						"label"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int path= 1;
						public const int label= 2;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class DeleteObjectAllVersions
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"path",
						"label"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int path= 1;
						public const int label= 2;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class GetObjectInfo
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"path",
						"label"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int path= 1;
						public const int label= 2;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class GetObjectVersion
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"id"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int id= 1;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class CreateBucket
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"path",
						"label"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int path= 1;
						public const int label= 2;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class PutObjectVersion
			{
				public class InArg
				{
					public static String[] Names = {
						"ticket",
						"path",
						"label",
						"fileName",
						"retriever"
						};
					public class ID
					{
						public const int ticket= 0;
						public const int path= 1;
						public const int label= 2;
						public const int fileName= 3;
						public const int retriever= 4;
					}
					}
				public class OutArg
				{
					public static String[] Names = {
						"returnValue"
						};
					public class ID
					{
						public const int returnValue= 0;
					}
					}
				}
			public class ID
			{
				public const int heartbeat= 0;
				public const int getVersion= 1;
				public const int GetBucketInfo= 2;
				public const int DeleteObjectAllVersions= 3;
				public const int GetObjectInfo= 4;
				public const int GetObjectVersion= 5;
				public const int CreateBucket= 6;
				public const int PutObjectVersion= 7;
			}
			}
		}

	#endregion

		/// <summary>
		/// Subclasses implement the six abstract storage methods. This base supplies packet
		/// dispatch, the heartbeat and version methods, and the object ID and core bookkeeping.
		/// </summary>
		public abstract class StorageServiceSkeleton : ISkeletonObject, IStorageService
		{
			public abstract BucketInfo GetBucketInfo(String ticket, String[] path, String label);

			public abstract int DeleteObjectAllVersions(String ticket, String[] path, String label);

			public abstract ObjectInfo GetObjectInfo(String ticket, String[] path, String label);

			public abstract IFileRetriever GetObjectVersion(String ticket, String id);

			public abstract String CreateBucket(String ticket, String[] path, String label);

			public abstract String PutObjectVersion(String ticket, String[] path, String label, String fileName, IFileRetriever retriever);


			#region generated code for communication encapsulation

			/// <summary>
			/// This service accepts no one-way notifications. The method throws for every methodId,
			/// so storage calls work only through invokePacket.
			/// </summary>
			public void notifyPacket(int methodId, IPacketExtractor pe)
			{
				throw new Exception("internal error");
			}

			/// <summary>
			/// pe holds the incoming arguments and pi receives the reply. An ID outside 0 to 7,
			/// such as 8 or -1, reaches the default branch and throws.
			/// </summary>
			public void invokePacket(int methodId, IPacketExtractor pe, IPacketInserter pi)
			{
				try
				{
					switch(methodId)
					{
					case StorageServiceIds.Method.ID.heartbeat:
						heartbeatInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.getVersion:
						getVersionInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.GetBucketInfo:
						GetBucketInfoInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.DeleteObjectAllVersions:
						DeleteObjectAllVersionsInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.GetObjectInfo:
						GetObjectInfoInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.GetObjectVersion:
						GetObjectVersionInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.CreateBucket:
						CreateBucketInvoke(pe, pi); break;
					case StorageServiceIds.Method.ID.PutObjectVersion:
						PutObjectVersionInvoke(pe, pi); break;
					default:
				throw new System.Exception("internal error");
					}
				}
				catch(TimeOutException tome)
				{
					// A TimeOutException raised by a helper or by a subclass method is rethrown as
					// a plain Exception with the message "timeout" and the original as its
					// InnerException. Other exceptions pass through unchanged.
					throw new Exception("timeout", tome);
				}
			}

			/// <summary>
			/// The scopes are entered and left even though heartbeat has no arguments or results,
			/// so it follows the same read, call, write sequence as every other helper.
			/// </summary>
			private void heartbeatInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				pe.enterScope(StorageServiceIds.Method.heartbeat.InArg.Names);
				pe.leaveScope();

				// call the real method
				heartbeat();

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.heartbeat.OutArg.Names);
				pi.leaveScope();
			}

			private void getVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				pe.enterScope(StorageServiceIds.Method.getVersion.InArg.Names);
				pe.leaveScope();

				// call the real method
				String returnValue = getVersion();

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.getVersion.OutArg.Names);
				// The version string goes into slot 0, the only OutArg of getVersion.
				pi.insertString(StorageServiceIds.Method.getVersion.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			/// <summary>
			/// Locals start as an empty string and an empty array because C# requires ref arguments
			/// to be assigned before they are passed to the extractor.
			/// </summary>
			private void GetBucketInfoInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				String ticket = "";
				String[] path = new String[0];
				String label = "";
				// Extraction follows InArg.ID: ticket at 0, path at 1, label at 2. path uses
				// extractStringSequence because it is a String[].
				pe.enterScope(StorageServiceIds.Method.GetBucketInfo.InArg.Names);
				pe.extractString(StorageServiceIds.Method.GetBucketInfo.InArg.ID.ticket, ref ticket);
				pe.extractStringSequence(StorageServiceIds.Method.GetBucketInfo.InArg.ID.path, ref path);
				pe.extractString(StorageServiceIds.Method.GetBucketInfo.InArg.ID.label, ref label);
				pe.leaveScope();

				// call the real method
				BucketInfo returnValue = GetBucketInfo(ticket, path, label);

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.GetBucketInfo.OutArg.Names);
				// BucketInfo is written with insertRecord. Other helpers match the writer to the
				// result type: insertInt for int, insertString for String, and insertObject for
				// IFileRetriever.
				pi.insertRecord(StorageServiceIds.Method.GetBucketInfo.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			private void DeleteObjectAllVersionsInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				String ticket = "";
				String[] path = new String[0];
				String label = "";
				pe.enterScope(StorageServiceIds.Method.DeleteObjectAllVersions.InArg.Names);
				pe.extractString(StorageServiceIds.Method.DeleteObjectAllVersions.InArg.ID.ticket, ref ticket);
				pe.extractStringSequence(StorageServiceIds.Method.DeleteObjectAllVersions.InArg.ID.path, ref path);
				pe.extractString(StorageServiceIds.Method.DeleteObjectAllVersions.InArg.ID.label, ref label);
				pe.leaveScope();

				// call the real method
				int returnValue = DeleteObjectAllVersions(ticket, path, label);

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.DeleteObjectAllVersions.OutArg.Names);
				// The int status from the subclass is written unchanged into slot 0.
				pi.insertInt(StorageServiceIds.Method.DeleteObjectAllVersions.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			private void GetObjectInfoInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				String ticket = "";
				String[] path = new String[0];
				String label = "";
				pe.enterScope(StorageServiceIds.Method.GetObjectInfo.InArg.Names);
				pe.extractString(StorageServiceIds.Method.GetObjectInfo.InArg.ID.ticket, ref ticket);
				pe.extractStringSequence(StorageServiceIds.Method.GetObjectInfo.InArg.ID.path, ref path);
				pe.extractString(StorageServiceIds.Method.GetObjectInfo.InArg.ID.label, ref label);
				pe.leaveScope();

				// call the real method
				ObjectInfo returnValue = GetObjectInfo(ticket, path, label);

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.GetObjectInfo.OutArg.Names);
				pi.insertRecord(StorageServiceIds.Method.GetObjectInfo.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			/// <summary>
			/// This is the only storage call without path and label. It reads ticket at 0 and id at
			/// 1.
			/// </summary>
			private void GetObjectVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				String ticket = "";
				String id = "";
				pe.enterScope(StorageServiceIds.Method.GetObjectVersion.InArg.Names);
				pe.extractString(StorageServiceIds.Method.GetObjectVersion.InArg.ID.ticket, ref ticket);
				pe.extractString(StorageServiceIds.Method.GetObjectVersion.InArg.ID.id, ref id);
				pe.leaveScope();

				// call the real method
				IFileRetriever returnValue = GetObjectVersion(ticket, id);

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.GetObjectVersion.OutArg.Names);
				// The returned IFileRetriever is written with insertObject, so the caller receives
				// an object rather than the file's content.
				pi.insertObject(StorageServiceIds.Method.GetObjectVersion.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			private void CreateBucketInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				String ticket = "";
				String[] path = new String[0];
				String label = "";
				pe.enterScope(StorageServiceIds.Method.CreateBucket.InArg.Names);
				pe.extractString(StorageServiceIds.Method.CreateBucket.InArg.ID.ticket, ref ticket);
				pe.extractStringSequence(StorageServiceIds.Method.CreateBucket.InArg.ID.path, ref path);
				pe.extractString(StorageServiceIds.Method.CreateBucket.InArg.ID.label, ref label);
				pe.leaveScope();

				// call the real method
				String returnValue = CreateBucket(ticket, path, label);

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.CreateBucket.OutArg.Names);
				pi.insertString(StorageServiceIds.Method.CreateBucket.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			/// <summary>
			/// The widest storage call: ticket, path, label and fileName sit at positions 0 to 3,
			/// and the retriever object at 4.
			/// </summary>
			private void PutObjectVersionInvoke(IPacketExtractor pe, IPacketInserter pi)
			{
				// read the in arguments
				String ticket = "";
				String[] path = new String[0];
				String label = "";
				String fileName = "";
				// retriever starts as null because an interface local must be assigned before it
				// is passed by ref. extractObject then sets it.
				IFileRetriever retriever = null;
				pe.enterScope(StorageServiceIds.Method.PutObjectVersion.InArg.Names);
				pe.extractString(StorageServiceIds.Method.PutObjectVersion.InArg.ID.ticket, ref ticket);
				pe.extractStringSequence(StorageServiceIds.Method.PutObjectVersion.InArg.ID.path, ref path);
				pe.extractString(StorageServiceIds.Method.PutObjectVersion.InArg.ID.label, ref label);
				pe.extractString(StorageServiceIds.Method.PutObjectVersion.InArg.ID.fileName, ref fileName);
				pe.extractObject(StorageServiceIds.Method.PutObjectVersion.InArg.ID.retriever, ref retriever);
				pe.leaveScope();

				// call the real method
				String returnValue = PutObjectVersion(ticket, path, label, fileName, retriever);

				// insert the out arguments
				pi.enterScope(StorageServiceIds.Method.PutObjectVersion.OutArg.Names);
				pi.insertString(StorageServiceIds.Method.PutObjectVersion.OutArg.ID.returnValue, returnValue);
				pi.leaveScope();
			}

			#endregion

			#region generated code for default ISkeletonObject methods

			/// <summary>
			/// Zero means that no ID has been assigned. hasValidObjectID tests against this value,
			/// and setLocalObjectId replaces it.
			/// </summary>
			private int m_ObjectID = 0;
			/// <summary>
			/// This is set together with m_ObjectID in setLocalObjectId. Until that call it stays
			/// null, and getCore returns it as it is.
			/// </summary>
			private ICore m_Core = null;

			/**
			 * This method tries to deactivate this object which is useful in case that
			 * it is no longer necessary.
			 */
			public void deactivate()
			{
				// Hands this object back to the core that was stored by setLocalObjectId.
				m_Core.deactivate(this);
			}

			/**
			 * This method returns the core the object is registered in. In case the
			 * object is not activated in any core this will be null.
			 */
			public ICore getCore()
			{
				return m_Core;
			}

			/**
			 * This method returns the local object id rather then a global object id.
			 */
			public int getLocalObjectId()
			{
				return m_ObjectID;
			}

			/// <summary>
			/// The body is empty, so a heartbeat call succeeds just by reaching this method, and
			/// heartbeatInvoke then writes an empty reply.
			/// </summary>
			public void heartbeat()
			{
			}

			public String getVersion()
			{
				// This literal is what a remote caller receives from method ID 1 through
				// getVersionInvoke.
				return "281ccf255ff538b35c9f493deb8a5f8f9fd0d81f";
			}

			public String generatedVersion()
			{
				// generatedVersion has no entry in StorageServiceIds.Method.Names, so remote
				// callers cannot reach it. Only getVersion is exposed over the wire.
				return "281ccf255ff538b35c9f493deb8a5f8f9fd0d81f";
			}

			public bool hasSameVersion()
			{
				// The two strings above are equal, so this returns true.
				return getVersion() == generatedVersion();
			}

			/// <summary>
			/// Reference comparison: the result is true only when the argument is this same
			/// instance, not another object with an equal ID.
			/// </summary>
			public bool refersToSameObject(IObject skeletonObject)
			{
				return (this == skeletonObject);
			}

			/// <summary>
			/// An ID of 0 counts as unassigned, so any non-zero value, including a negative one,
			/// counts as valid.
			/// </summary>
			public bool hasValidObjectID()
			{
				return m_ObjectID != 0;
			}

			/// <summary>
			/// Both fields are replaced in one call, so calling it again moves the object to the
			/// new ID and core.
			/// </summary>
			public void setLocalObjectId(int objId, ICore core)
			{
				m_ObjectID = objId;
				m_Core = core;
			}

			#endregion
		}
}
