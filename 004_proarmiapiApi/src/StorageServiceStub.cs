/*
 * A client-side proxy for a storage service of buckets and object versions, addressed by a
 * string-array path plus a label. Most calls send a ticket, a path and a label, and return a
 * record, an int or a string read from the reply. GetObjectVersion instead sends a ticket and an
 * id and returns an IFileRetriever extracted from the reply. PutObjectVersion sends a local
 * IFileRetriever together with a file name. Each public method builds its own request on the
 * shared IRemoteObject with a fixed index from 0 to 7, writes arguments in positional order inside
 * a named scope, executes, and returns the field its private completion handler filled.
 */
using armi4net;

namespace proarmiapi.Api
{
    public class StorageServiceStub : IStorageService, IObject
    {
        /// <summary>
        /// Set once in the constructor. It is the only state shared across calls; handlers and
        /// requests are created per call.
        /// </summary>
        private IRemoteObject remoteObject;

        public StorageServiceStub(IRemoteObject remoteObject)
        {
            this.remoteObject = remoteObject;
        }

        public void heartbeat()
        {
            var response = new heartbeat_Result();
            // Index 0. The argument scope is entered and left with nothing in it before execute,
            // as in every call in these stubs.
            var request = remoteObject.createRequest(0, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.heartbeat.InArg.Names);
            pi.leaveScope();
            request.execute();
        }

        public string getVersion()
        {
            var response = new getVersion_Result();
            var request = remoteObject.createRequest(1, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.getVersion.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public BucketInfo GetBucketInfo(string ticket, string[] path, string label)
        {
            var response = new GetBucketInfo_Result();
            // Index 2. The path is written as a string sequence at position 1, between two plain
            // strings. For example, path {"a", "b"} with label "x" gives ticket at 0, the
            // two-element sequence at 1, and "x" at 2.
            var request = remoteObject.createRequest(2, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.GetBucketInfo.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertStringSequence(1, path);
            pi.insertString(2, label);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public int DeleteObjectAllVersions(string ticket, string[] path, string label)
        {
            var response = new DeleteObjectAllVersions_Result();
            // Index 3. It uses the same three arguments and positions as GetBucketInfo but returns
            // the int from reply position 0, 0 if complete never assigned it.
            var request = remoteObject.createRequest(3, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.DeleteObjectAllVersions.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertStringSequence(1, path);
            pi.insertString(2, label);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public ObjectInfo GetObjectInfo(string ticket, string[] path, string label)
        {
            var response = new GetObjectInfo_Result();
            // Index 4. The arguments match GetBucketInfo, and the reply is read as an ObjectInfo
            // record instead of a BucketInfo.
            var request = remoteObject.createRequest(4, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.GetObjectInfo.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertStringSequence(1, path);
            pi.insertString(2, label);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public IFileRetriever GetObjectVersion(string ticket, string id)
        {
            var response = new GetObjectVersion_Result();
            // Index 5. Unlike the path-based calls, it sends only the ticket and an id. The result
            // is extracted with extractObject rather than as a record.
            var request = remoteObject.createRequest(5, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.GetObjectVersion.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertString(1, id);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public string CreateBucket(string ticket, string[] path, string label)
        {
            var response = new CreateBucket_Result();
            // Index 6. It takes the same ticket, path and label arguments and returns the string
            // extracted at reply position 0, null if complete never wrote it.
            var request = remoteObject.createRequest(6, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.CreateBucket.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertStringSequence(1, path);
            pi.insertString(2, label);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public string PutObjectVersion(string ticket, string[] path, string label, string fileName, IFileRetriever retriever)
        {
            var response = new PutObjectVersion_Result();
            // Index 7, the widest argument list here: ticket 0, path 1, label 2, fileName 3, and
            // the retriever at 4 via insertObject. No file bytes are inserted in this packet, so
            // the content is represented only by the retriever argument.
            var request = remoteObject.createRequest(7, response);
            var pi = request.getPacketInserter();
            pi.enterScope(StorageServiceIds.Method.PutObjectVersion.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertStringSequence(1, path);
            pi.insertString(2, label);
            pi.insertString(3, fileName);
            pi.insertObject<IFileRetriever>(4, retriever);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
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
            // Casting another stub type throws InvalidCastException, and a null argument throws on
            // casted.remoteObject. Both are caught, so the method returns false.
            try
            {
                var casted = (StorageServiceStub)otherObject;
                return remoteObject.refersToSame(casted.remoteObject);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public string generatedVersion()
        {
            return "281ccf255ff538b35c9f493deb8a5f8f9fd0d81f";
        }

        public bool hasSameVersion()
        {
            // Makes a remote getVersion call and compares its string with the embedded constant.
            // Failures of that call are not caught here.
            return getVersion() == generatedVersion();
        }

        private class heartbeat_Result : BaseCompletionHandler
        {
            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.heartbeat.OutArg.Names);
                // The output scope is entered and left without extracting anything, since
                // heartbeat has no result.
                pe.leaveScope();
            }
        }

        private class getVersion_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.getVersion.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetBucketInfo_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Assigned through ref by extractRecord&lt;BucketInfo&gt; at position 0. It keeps its
            /// default value if complete does not run.
            /// </summary>
            public BucketInfo returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.GetBucketInfo.OutArg.Names);
                pe.extractRecord<BucketInfo>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class DeleteObjectAllVersions_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.DeleteObjectAllVersions.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetObjectInfo_Result : BaseCompletionHandler
        {
            public ObjectInfo returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.GetObjectInfo.OutArg.Names);
                pe.extractRecord<ObjectInfo>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetObjectVersion_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Assigned through ref by extractObject&lt;IFileRetriever&gt;. The interface reference
            /// stays null until complete runs.
            /// </summary>
            public IFileRetriever returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.GetObjectVersion.OutArg.Names);
                pe.extractObject<IFileRetriever>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class CreateBucket_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.CreateBucket.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class PutObjectVersion_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Receives the string at reply position 0 for PutObjectVersion. CreateBucket's handler
            /// has the same shape with its own scope names.
            /// </summary>
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(StorageServiceIds.Method.PutObjectVersion.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }
    }
}
