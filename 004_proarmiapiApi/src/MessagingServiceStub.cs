/*
 * A client-side proxy for a messaging service that manages connections and the queues attached to
 * them. Every operation other than heartbeat and getVersion takes a ticket string at position 0.
 * CreateConnection also sends a local IMessageListenerService object and returns a ConnectionInfo
 * record, while TerminateConnection, AddQueueToConnection and RemoveQueueFromConnection each
 * return an int read from the reply. The calls share one IRemoteObject and keep no other state.
 * Each builds its own request with a fixed method index from 0 to 5 and returns the field its
 * fresh completion handler filled.
 */
using armi4net;

namespace proarmiapi.Api
{
    public class MessagingServiceStub : IMessagingService, IObject
    {
        /// <summary>
        /// The only field. It is set in the constructor and read by every request and identity
        /// method.
        /// </summary>
        private IRemoteObject remoteObject;

        public MessagingServiceStub(IRemoteObject remoteObject)
        {
            this.remoteObject = remoteObject;
        }

        public void heartbeat()
        {
            var response = new heartbeat_Result();
            // Index 0. The empty argument scope is still entered and left before execute, the
            // sequence every call here follows.
            var request = remoteObject.createRequest(0, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessagingServiceIds.Method.heartbeat.InArg.Names);
            pi.leaveScope();
            request.execute();
        }

        public string getVersion()
        {
            var response = new getVersion_Result();
            var request = remoteObject.createRequest(1, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessagingServiceIds.Method.getVersion.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public int TerminateConnection(string ticket, string connectionId)
        {
            var response = new TerminateConnection_Result();
            // Index 2. connectionId follows the ticket at position 1, and the int extracted at
            // reply position 0 is returned unchanged, 0 if complete never assigned it.
            var request = remoteObject.createRequest(2, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessagingServiceIds.Method.TerminateConnection.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertString(1, connectionId);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public ConnectionInfo CreateConnection(string ticket, IMessageListenerService listener)
        {
            var response = new CreateConnection_Result();
            // Index 3. The ticket goes in position 0 and the listener in position 1.
            var request = remoteObject.createRequest(3, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessagingServiceIds.Method.CreateConnection.InArg.Names);
            pi.insertString(0, ticket);
            // The listener is written with insertObject, the same call StorageServiceStub uses for
            // its IFileRetriever argument. Data records such as MessageData go through
            // insertRecord instead.
            pi.insertObject<IMessageListenerService>(1, listener);
            pi.leaveScope();
            request.execute();
            // The ConnectionInfo is built by extractRecord in the handler. It keeps its default
            // value if complete never ran.
            return response.returnValue;
        }

        public int AddQueueToConnection(string ticket, string queueId, string connectionId)
        {
            var response = new AddQueueToConnection_Result();
            // Index 4. The positions are ticket 0, queueId 1, connectionId 2, and the int from
            // reply position 0 is returned as is.
            var request = remoteObject.createRequest(4, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessagingServiceIds.Method.AddQueueToConnection.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertString(1, queueId);
            pi.insertString(2, connectionId);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public int RemoveQueueFromConnection(string ticket, string queueId, string connectionId)
        {
            var response = new RemoveQueueFromConnection_Result();
            // Index 5. It uses exactly the same three strings and positions as
            // AddQueueToConnection and differs only in the method index and scope names.
            var request = remoteObject.createRequest(5, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessagingServiceIds.Method.RemoveQueueFromConnection.InArg.Names);
            pi.insertString(0, ticket);
            pi.insertString(1, queueId);
            pi.insertString(2, connectionId);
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
            // A mismatched type fails the cast, and null fails on casted.remoteObject. The catch
            // turns both into false.
            try
            {
                var casted = (MessagingServiceStub)otherObject;
                return remoteObject.refersToSame(casted.remoteObject);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public string generatedVersion()
        {
            return "53ff9ef3aa2bfe0aa1e4d5ec6a6453301a6dcf11";
        }

        public bool hasSameVersion()
        {
            // Each call costs a round trip for getVersion. The result is true only on an exact
            // string match with the embedded constant.
            return getVersion() == generatedVersion();
        }

        private class heartbeat_Result : BaseCompletionHandler
        {
            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessagingServiceIds.Method.heartbeat.OutArg.Names);
                pe.leaveScope();
            }
        }

        private class getVersion_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessagingServiceIds.Method.getVersion.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class TerminateConnection_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessagingServiceIds.Method.TerminateConnection.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class CreateConnection_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Filled through ref by extractRecord&lt;ConnectionInfo&gt; at position 0 of the
            /// CreateConnection output scope.
            /// </summary>
            public ConnectionInfo returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessagingServiceIds.Method.CreateConnection.OutArg.Names);
                pe.extractRecord<ConnectionInfo>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class AddQueueToConnection_Result : BaseCompletionHandler
        {
            /// <summary>
            /// Receives the int at position 0 for AddQueueToConnection. RemoveQueueFromConnection's
            /// handler has the same shape with its own scope names.
            /// </summary>
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessagingServiceIds.Method.AddQueueToConnection.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class RemoveQueueFromConnection_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessagingServiceIds.Method.RemoveQueueFromConnection.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }
    }
}
