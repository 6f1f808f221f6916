/*
 * Client-side proxy that turns each ISessionManagerService call into a request on a wrapped
 * IRemoteObject. Every call follows one pattern: create a private result handler, ask the remote
 * object for a request by method number, write the arguments by position inside that method's
 * InArg scope, run execute, and return the value that the handler's complete method read from the
 * reply's OutArg scope. The only state is the remote object given to the constructor. The identity
 * helpers delegate to that object, and hasSameVersion compares the server's getVersion answer with
 * a fixed string.
 */
namespace proarmiapi.Api
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using armi4net;


    /// <summary>Synchronous stub for SessionManagerService.</summary>
    public class SessionManagerServiceStub : ISessionManagerService, IObject
    {
        /// <summary>Result object for heartbeat.</summary>
        class heartbeat_Result : BaseCompletionHandler
        {
            /// <summary>
            /// The heartbeat reply carries no values, so complete only enters and leaves the OutArg
            /// scope.
            /// </summary>
            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.heartbeat.OutArg.Names);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for getVersion.</summary>
        class getVersion_Result : BaseCompletionHandler
        {
            public string returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.getVersion.OutArg.Names);
                // Each result handler reads its single value at index 0 of its method's OutArg
                // scope.
                pe.extractString(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for NewSession.</summary>
        class NewSession_Result : BaseCompletionHandler
        {
            public Session returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.NewSession.OutArg.Names);
                // The record is passed by ref, so the extractor supplies the Session that ends up
                // in returnValue.
                pe.extractRecord<Session>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for StartSession.</summary>
        class StartSession_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.StartSession.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for InterruptSession.</summary>
        class InterruptSession_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.InterruptSession.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for SetRequestInfo.</summary>
        class SetRequestInfo_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.SetRequestInfo.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for RetrieveSessionInfo.</summary>
        class RetrieveSessionInfo_Result : BaseCompletionHandler
        {
            public SessionInfo returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.RetrieveSessionInfo.OutArg.Names);
                pe.extractRecord<SessionInfo>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for RetrieveSessions.</summary>
        class RetrieveSessions_Result : BaseCompletionHandler
        {
            public IList<SessionInfo> returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.RetrieveSessions.OutArg.Names);
                // The reply holds a list of SessionInfo records as one sequence at index 0.
                pe.extractRecordSequence<SessionInfo>(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>Result object for ClearSessionDatabase.</summary>
        class ClearSessionDatabase_Result : BaseCompletionHandler
        {
            public int returnValue;

            public override void complete(IPacketExtractor pe)
            {
                pe.enterScope(SessionManagerServiceIds.Method.ClearSessionDatabase.OutArg.Names);
                pe.extractInt(0, ref returnValue);
                pe.leaveScope();
            }
        }

        /// <summary>
        /// Set once by the constructor; every remote call and identity check goes through it.
        /// </summary>
        private IRemoteObject remoteObject;

        public void heartbeat()
        {
            heartbeat_Result completionHandler = new heartbeat_Result();
            // Method number 0. The nine methods use 0 to 8 in declaration order, from heartbeat at
            // 0 to ClearSessionDatabase at 8, and the number picks the method at the other end.
            IRemoteRequest request = this.remoteObject.createRequest(0, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            // Even with no arguments, the InArg scope is entered and left so that the request
            // still has its argument section.
            inserter.enterScope(SessionManagerServiceIds.Method.heartbeat.InArg.Names);
            inserter.leaveScope();

            // heartbeat returns nothing, so whatever the handler saw is discarded.
            request.execute();
        }

        public string getVersion()
        {
            getVersion_Result completionHandler = new getVersion_Result();
            IRemoteRequest request = this.remoteObject.createRequest(1, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.getVersion.InArg.Names);
            inserter.leaveScope();

            request.execute();
            
            // Read as soon as execute returns, so this relies on complete having run during
            // execute; if it has not, the default null comes back.
            return completionHandler.returnValue;
        }

        public Session NewSession(string ticket, Project project)
        {
            NewSession_Result completionHandler = new NewSession_Result();
            IRemoteRequest request = this.remoteObject.createRequest(2, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.NewSession.InArg.Names);
            // Argument indices are positions inside the InArg scope: the string at 0, the Project
            // record at 1.
            inserter.insertString(0, ticket);
            inserter.insertRecord(1, project);
            inserter.leaveScope();

            request.execute();
            
            return completionHandler.returnValue;
        }

        public int StartSession(string ticket, Session session, string licenseName, int priorityAdjustment, int scheduledAt)
        {
            StartSession_Result completionHandler = new StartSession_Result();
            IRemoteRequest request = this.remoteObject.createRequest(3, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.StartSession.InArg.Names);
            // Five arguments in a fixed order: a string, the Session record, a string, and then
            // two ints at indices 3 and 4.
            inserter.insertString(0, ticket);
            inserter.insertRecord(1, session);
            inserter.insertString(2, licenseName);
            inserter.insertInt(3, priorityAdjustment);
            inserter.insertInt(4, scheduledAt);
            inserter.leaveScope();

            request.execute();
            
            // If complete did not run, this returns the int default, 0.
            return completionHandler.returnValue;
        }

        public int InterruptSession(string ticket, Session session)
        {
            InterruptSession_Result completionHandler = new InterruptSession_Result();
            IRemoteRequest request = this.remoteObject.createRequest(4, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.InterruptSession.InArg.Names);
            inserter.insertString(0, ticket);
            inserter.insertRecord(1, session);
            inserter.leaveScope();

            request.execute();
            
            return completionHandler.returnValue;
        }

        public int SetRequestInfo(string ticket, Session session, RequestInfo requestInfo)
        {
            SetRequestInfo_Result completionHandler = new SetRequestInfo_Result();
            IRemoteRequest request = this.remoteObject.createRequest(5, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.SetRequestInfo.InArg.Names);
            inserter.insertString(0, ticket);
            inserter.insertRecord(1, session);
            // The RequestInfo record is written at index 2, after the string and the Session.
            inserter.insertRecord(2, requestInfo);
            inserter.leaveScope();

            request.execute();
            
            return completionHandler.returnValue;
        }

        public SessionInfo RetrieveSessionInfo(string ticket, string sessionId)
        {
            RetrieveSessionInfo_Result completionHandler = new RetrieveSessionInfo_Result();
            IRemoteRequest request = this.remoteObject.createRequest(6, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.RetrieveSessionInfo.InArg.Names);
            inserter.insertString(0, ticket);
            // Unlike the other calls, the session is identified here by a plain string at index 1
            // instead of a Session record.
            inserter.insertString(1, sessionId);
            inserter.leaveScope();

            request.execute();
            
            return completionHandler.returnValue;
        }

        public IList<SessionInfo> RetrieveSessions(string ticket)
        {
            RetrieveSessions_Result completionHandler = new RetrieveSessions_Result();
            IRemoteRequest request = this.remoteObject.createRequest(7, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.RetrieveSessions.InArg.Names);
            inserter.insertString(0, ticket);
            inserter.leaveScope();

            request.execute();
            
            // The list object is whatever the extractor placed in returnValue through the ref
            // parameter.
            return completionHandler.returnValue;
        }

        public int ClearSessionDatabase(string ticket, string[] id)
        {
            ClearSessionDatabase_Result completionHandler = new ClearSessionDatabase_Result();
            IRemoteRequest request = this.remoteObject.createRequest(8, completionHandler);
            IPacketInserter inserter = request.getPacketInserter();
            inserter.enterScope(SessionManagerServiceIds.Method.ClearSessionDatabase.InArg.Names);
            inserter.insertString(0, ticket);
            // The whole id array goes out as one string sequence at index 1.
            inserter.insertStringSequence(1, id);
            inserter.leaveScope();

            request.execute();
            
            return completionHandler.returnValue;
        }

        /// <summary>
        /// Every method dereferences the stored object, so a null argument here makes each later
        /// call throw NullReferenceException.
        /// </summary>
        public SessionManagerServiceStub(IRemoteObject remoteObject)
        {
            this.remoteObject = remoteObject;
        }

        public IRemoteObject getRemoteObject()
        {
            return this.remoteObject;
        }

        public int getLocalObjectId()
        {
            // Delegates to the wrapped remote object; the stub has no id of its own.
            return this.remoteObject.getLocalObjectId();
        }

        /// <summary>
        /// Compares the wrapped remote objects, not the stubs. Example: a null otherObject casts
        /// fine, then other.remoteObject throws NullReferenceException, which is caught, so the
        /// result is false. Any other IObject type fails the cast with InvalidCastException, which
        /// also gives false.
        /// </summary>
        public bool refersToSameObject(IObject otherObject)
        {
            try {
                SessionManagerServiceStub other = (SessionManagerServiceStub) otherObject;
                return this.remoteObject.refersToSame(other.remoteObject);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Fixed identifier that hasSameVersion compares with the server's answer.
        /// </summary>
        public string generatedVersion()
        {
            return "7b6eb118e165e3c9fc1c9dc14ca64e00884ac7d2";
        }

        public bool hasSameVersion()
        {
            // Costs one remote getVersion round trip; == compares string contents, so the result
            // is true only on an exact match.
            return getVersion() == generatedVersion();
        }
	}
}
