/*
 * A client-side proxy for the authentication interface. Each public call creates a request on the
 * wrapped IRemoteObject with a fixed method index, writes its arguments into a named scope through
 * the packet inserter, and executes the request. It then returns whatever the call's private
 * completion handler extracted from the reply. The indexes are 0 for heartbeat, 1 for getVersion
 * and 2 for Login. Every call builds a fresh handler and request, so the only state kept between
 * calls is the remote object reference.
 */
using armi4net;

namespace proarmiapi.Api
{
    public class AuthenticationServiceStub : IAuthenticationService, IObject
    {
        /// <summary>
        /// Set once by the constructor and never reassigned. Every remote call, the identity check
        /// and getLocalObjectId all go through it.
        /// </summary>
        private IRemoteObject remoteObject;

        public AuthenticationServiceStub(IRemoteObject remoteObject)
        {
            this.remoteObject = remoteObject;
        }

        public void heartbeat()
        {
            var response = new heartbeat_Result();
            var request = remoteObject.createRequest(0, response);
            var pi = request.getPacketInserter();
            pi.enterScope(AuthenticationServiceIds.Method.heartbeat.InArg.Names);
            pi.leaveScope();
            request.execute();
        }

        public string getVersion()
        {
            var response = new getVersion_Result();
            var request = remoteObject.createRequest(1, response);
            var pi = request.getPacketInserter();
            pi.enterScope(AuthenticationServiceIds.Method.getVersion.InArg.Names);
            pi.leaveScope();
            request.execute();
            return response.returnValue;
        }

        public string Login(string dnsName, string environment, string username, string password)
        {
            var response = new Login_Result();
            // Index 2 selects Login. Argument positions 0 to 3 follow the parameter order dnsName,
            // environment, username, password. The returned string is the one the handler
            // extracted at reply position 0, or null if complete never assigned it.
            var request = remoteObject.createRequest(2, response);
            var pi = request.getPacketInserter();
            pi.enterScope(AuthenticationServiceIds.Method.Login.InArg.Names);
            pi.insertString(0, dnsName);
            pi.insertString(1, environment);
            pi.insertString(2, username);
            pi.insertString(3, password);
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
            // A non-stub argument makes the cast throw InvalidCastException. A null argument casts
            // to null and then throws on casted.remoteObject. Both cases land in the catch and
            // yield false.
            try
            {
                var casted = (AuthenticationServiceStub)otherObject;
                return remoteObject.refersToSame(casted.remoteObject);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public string generatedVersion()
        {
            return "921d6aa2fa7667dd78bacc45f672e9b60783e8cb";
        }

        public bool hasSameVersion()
        {
            // Makes a full remote getVersion call without a try, so any failure of that call
            // reaches the caller. The result is true only when the reply string exactly equals the
            // embedded constant.
            return getVersion() == generatedVersion();
        }

        private class heartbeat_Result : BaseCompletionHandler
        {
            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(AuthenticationServiceIds.Method.heartbeat.OutArg.Names);
                pe.leaveScope();
            }
        }

        private class getVersion_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(AuthenticationServiceIds.Method.getVersion.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        private class Login_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(AuthenticationServiceIds.Method.Login.OutArg.Names);
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }
    }
}
