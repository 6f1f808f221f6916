/*
 * A client-side proxy for a remote file source, whose calls report a file's size, name and local
 * path, read a byte range, and report a transfer status. Every public method follows the same
 * pattern: create a typed completion handler, open a request on the wrapped IRemoteObject with a
 * fixed method index, enter the method's argument scope, insert arguments by position, leave the
 * scope and execute. The indexes run from 0 for heartbeat to 6 for TransferComplete. Results are
 * read from the handler field filled at position 0 of the reply scope. StorageServiceStub sends an
 * IFileRetriever in PutObjectVersion and receives one from GetObjectVersion.
 */
using armi4net;

namespace proarmiapi.Api
{
    public class FileRetrieverStub : IFileRetriever, IObject
    {
        /// <summary>
        /// The only state the stub holds, assigned in the constructor. Requests, handlers and
        /// results are all per call.
        /// </summary>
        private IRemoteObject remoteObject;

        public FileRetrieverStub(IRemoteObject remoteObject)
        {
            this.remoteObject = remoteObject;
        }

        public void heartbeat()
        {
            var response = new heartbeat_Result();
            // Index 0. The argument scope is opened and closed even though there are no arguments,
            // the same sequence every call in these stubs uses before execute.
            var request = remoteObject.createRequest(0, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.heartbeat.InArg.Names);
            pi.leaveScope();
            request.execute();
        }

        public string getVersion()
        {
            var response = new getVersion_Result();
            var request = remoteObject.createRequest(1, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.getVersion.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public int GetSize()
        {
            var response = new GetSize_Result();
            // Index 2, with no arguments. The int comes from reply position 0, so a size is
            // limited to int range, and 0 is returned if complete never assigned the field.
            var request = remoteObject.createRequest(2, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.GetSize.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public string GetName()
        {
            var response = new GetName_Result();
            // Index 3, with no arguments. GetName and GetLocalFilePath (index 4) differ only in
            // index and scope names; both return a string, null if the handler never wrote it.
            var request = remoteObject.createRequest(3, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.GetName.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public string GetLocalFilePath()
        {
            var response = new GetLocalFilePath_Result();
            var request = remoteObject.createRequest(4, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.GetLocalFilePath.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        /// <summary>
        /// Index 5. For example, GetBytes(4096, 1024) writes 4096 at position 0 and 1024 at
        /// position 1. The result is the array extractByteSequence produced in the handler, or null
        /// if complete never ran.
        /// </summary>
        public byte[] GetBytes(int offset, int size)
        {
            var response = new GetBytes_Result();
            var request = remoteObject.createRequest(5, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.GetBytes.InArg.Names);
            pi.insertInt(0, offset);
            pi.insertInt(1, size);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        /// <summary>
        /// Index 6. The status goes in position 0, and the int extracted from the reply is returned
        /// unchanged, defaulting to 0 if nothing was assigned.
        /// </summary>
        public int TransferComplete(int status)
        {
            var response = new TransferComplete_Result();
            var request = remoteObject.createRequest(6, response);
            var pi = request.getPacketInserter();
            pi.enterScope(FileRetrieverIds.Method.TransferComplete.InArg.Names);
            pi.insertInt(0, status);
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
            // Casting a different IObject type throws InvalidCastException. A null argument passes
            // the cast but throws on casted.remoteObject. Both are caught and give false rather
            // than propagating.
            try
            {
                var casted = (FileRetrieverStub)otherObject;
                return remoteObject.refersToSame(casted.remoteObject);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public string generatedVersion()
        {
            return "a6bb3298eb047b5ad970e3e2dad6205512874bf1";
        }

        public bool hasSameVersion()
        {
            // Performs a real remote call through getVersion, so it can fail like any other call.
            // It compares the reply to the embedded constant with ordinary string equality.
            return getVersion() == generatedVersion();
        }

        /// <summary>
        /// Checks only that the reply carries the heartbeat output scope. It stores nothing, so
        /// heartbeat returns no value.
        /// </summary>
        private class heartbeat_Result : BaseCompletionHandler
        {
            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.heartbeat.OutArg.Names);
                pe.leaveScope();
            }
        }

        private class getVersion_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.getVersion.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetSize_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.GetSize.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetName_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.GetName.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetLocalFilePath_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.GetLocalFilePath.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class GetBytes_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Written through ref by extractByteSequence, so the array instance comes from the
            /// extractor. It stays null until complete runs.
            /// </summary>
            public byte[] returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.GetBytes.OutArg.Names);
                pe.extractByteSequence(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class TransferComplete_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Holds the int extracted at position 0 for TransferComplete. It keeps the default 0
            /// if complete is never called.
            /// </summary>
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(FileRetrieverIds.Method.TransferComplete.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }
    }
}
