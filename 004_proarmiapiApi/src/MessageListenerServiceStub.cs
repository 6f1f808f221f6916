/*
 * A client-side proxy for a message listener. Besides heartbeat (index 0) and getVersion (index
 * 1), it offers SendAsyncMessage (index 2), which sends a ticket string and a MessageData record
 * and reads no reply. MessagingServiceStub passes an IMessageListenerService into
 * CreateConnection, so objects of this interface appear as arguments there. All calls share the
 * single IRemoteObject given to the constructor.
 */
using armi4net;

namespace proarmiapi.Api
{
    public class MessageListenerServiceStub : IMessageListenerService, IObject
    {
        /// <summary>
        /// Assigned once in the constructor and used by every call and by the identity checks.
        /// </summary>
        private IRemoteObject remoteObject;

        public MessageListenerServiceStub(IRemoteObject remoteObject)
        {
            this.remoteObject = remoteObject;
        }

        public void heartbeat()
        {
            var response = new heartbeat_Result();
            var request = remoteObject.createRequest(0, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessageListenerServiceIds.Method.heartbeat.InArg.Names);
            pi.leaveScope();
            request.execute();
        }

        public string getVersion()
        {
            var response = new getVersion_Result();
            var request = remoteObject.createRequest(1, response);
            var pi = request.getPacketInserter();
            pi.enterScope(MessageListenerServiceIds.Method.getVersion.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public void SendAsyncMessage(string ticket, MessageData message)
        {
            // No handler is created for this call. createRequest receives null, and nothing reads
            // a reply, so the method never returns a result.
            ICompletionHandler response = null;
            // A TimeOutException thrown anywhere inside the try is discarded, so the call returns
            // normally. Any other exception still propagates to the caller.
            try
            {
                var request = remoteObject.createRequest(2, response);
                var pi = request.getPacketInserter();
                pi.enterScope(MessageListenerServiceIds.Method.SendAsyncMessage.InArg.Names);
                pi.insertString(0, ticket);
                // The message is written as a record at position 1, after the ticket string at
                // position 0.
                pi.insertRecord(1, message);
                pi.leaveScope();
                request.execute();
            }
            catch (TimeOutException)
            {
            }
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
            // A different stub type fails the cast, and a null argument fails on
            // casted.remoteObject. Either exception is caught, and the method returns false.
            try
            {
                var casted = (MessageListenerServiceStub)otherObject;
                return remoteObject.refersToSame(casted.remoteObject);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public string generatedVersion()
        {
            return "cf928d7317e2d27eec68d9163c609fa8e53c35d9";
        }

        public bool hasSameVersion()
        {
            // Triggers the remote getVersion call at index 1 and compares its string with the
            // embedded constant. An exception from that call is not caught here.
            return getVersion() == generatedVersion();
        }

        private class heartbeat_Result : BaseCompletionHandler
        {
            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessageListenerServiceIds.Method.heartbeat.OutArg.Names);
                pe.leaveScope();
            }
        }

        private class getVersion_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(MessageListenerServiceIds.Method.getVersion.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }
    }
}
