// Stand-in for the modelling engine (not the engine itself): the objects "Server" and the
// sessions it creates, answering from the model in memory (Model.cs).
using System;
using System.Collections.Generic;
using System.Reflection;
using armi4net;
using log4net;
using rapi4net.RAPI;

namespace EngineStandIn
{
    internal class EngineServer : ServerSkeleton
    {
        private readonly List<EngineSession> m_Sessions = new List<EngineSession>();

        public override ISession createSession(string apiVersion, ISessionCallback callback, ref Status status)
        {
            EngineSession session = new EngineSession(this, callback);
            getCore().activate(session);
            lock (m_Sessions)
            {
                m_Sessions.Add(session);
            }
            return session;
        }

        internal void remove(EngineSession session)
        {
            lock (m_Sessions)
            {
                m_Sessions.Remove(session);
            }
        }

        /// <summary>Tells every open session that the engine goes down.</summary>
        internal void shutdown()
        {
            List<EngineSession> sessions;
            lock (m_Sessions)
            {
                sessions = new List<EngineSession>(m_Sessions);
            }
            foreach (EngineSession session in sessions)
            {
                session.serverShutdown();
            }
        }
    }

    internal class EngineSession : SessionSkeleton
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Message codes of the SDK (BravozaMessageCode).</summary>
        internal const int Info = 1;
        internal const int InvalidUse = 3;
        internal const int Runtime = 4;

        private readonly EngineServer m_Server;
        private readonly ISessionCallback m_CallBack;
        internal Model m_Model;
        /// <summary>The version of each data item and element space as this session last reported it.</summary>
        private readonly Dictionary<Item, int> m_KnownData = new Dictionary<Item, int>();
        private readonly Dictionary<ElementSpace, int> m_KnownSpaces = new Dictionary<ElementSpace, int>();
        private readonly List<ISkeletonObject> m_Objects = new List<ISkeletonObject>();

        internal EngineSession(EngineServer server, ISessionCallback callBack)
        {
            m_Server = server;
            m_CallBack = callBack;
        }

        internal static void fail(ref Status status, int code, string message)
        {
            status.flags = 1;
            status.messages.Add(new StatusMessage { code = code, message = message });
        }

        /// <summary>Tells the client something outside of any call: an info message.</summary>
        internal void report(string message)
        {
            Status status = new Status();
            status.messages.Add(new StatusMessage { code = Info, message = message });
            m_CallBack.onStatusMessage(status);
        }

        /// <summary>Activates an object handed to the client, so that it can be called; close deactivates it.</summary>
        internal T hand<T>(T obj) where T : ISkeletonObject
        {
            getCore().activate(obj);
            lock (m_Objects)
            {
                m_Objects.Add(obj);
            }
            return obj;
        }

        internal void release(ISkeletonObject obj)
        {
            lock (m_Objects)
            {
                if (!m_Objects.Remove(obj))
                {
                    return;
                }
            }
            getCore().deactivate(obj);
        }

        public override void openProject(string projectName, SessionOptions options, ref Status status)
        {
            logger.InfoFormat("openProject({0})", projectName);
            try
            {
                m_Model = Model.open(projectName);
            }
            catch (Exception e)
            {
                fail(ref status, Runtime, "Unable to open project '" + projectName + "': " + e.Message);
            }
        }

        public override IData getData(ref string Name, ref int type, ref Status status)
        {
            lock (m_Model.Lock)
            {
                Item item;
                if (!m_Model.Items.TryGetValue(Name, out item))
                {
                    fail(ref status, InvalidUse, "The identifier '" + Name + "' does not exist.");
                    return null;
                }
                // A kind (8 set, 16 scalar, 32 parameter) matches its bit, 1 matches all, any
                // other code must be the exact type.
                bool kind = type == 8 || type == 16 || type == 32;
                if (type != 1 && (kind ? (type & item.TypeCode) == 0 : type != item.TypeCode))
                {
                    fail(ref status, InvalidUse, "The identifier '" + Name + "' is not of the requested type.");
                    return null;
                }
                Name = item.Name;
                type = item.TypeCode;
                m_KnownData[item] = item.Version;
                return hand(new EngineData(this, item, null));
            }
        }

        public override IProcedure getProcedure(ref string Name, ref Status status)
        {
            ProcedureItem proc;
            if (!m_Model.Procedures.TryGetValue(Name, out proc))
            {
                fail(ref status, InvalidUse, "The procedure '" + Name + "' does not exist.");
                return null;
            }
            Name = proc.Name;
            return hand(new EngineProcedure(this, proc));
        }

        public override IElementSpace getElementSpace(string elementSpaceName, IElementSpaceCallBack esCallBack, ref Status status)
        {
            lock (m_Model.Lock)
            {
                SetItem root = m_Model.find(elementSpaceName) as SetItem;
                if (root == null || root.Parent != null || root.IsInteger)
                {
                    fail(ref status, InvalidUse, "There is no element space '" + elementSpaceName + "'.");
                    return null;
                }
                m_KnownSpaces[root.Space] = root.Space.Version;
                return hand(new EngineElementSpace(this, root.Space, esCallBack));
            }
        }

        public override void getChanged(ref IList<DataChange> ChangedData, ref string[] ChangedElementSpaces, ref Status status)
        {
            List<DataChange> changes = new List<DataChange>();
            List<string> spaces = new List<string>();
            lock (m_Model.Lock)
            {
                foreach (Item item in new List<Item>(m_KnownData.Keys))
                {
                    if (m_KnownData[item] != item.Version)
                    {
                        m_KnownData[item] = item.Version;
                        changes.Add(new DataChange { DataName = item.Name, DataVersion = item.Version });
                    }
                }
                foreach (ElementSpace space in new List<ElementSpace>(m_KnownSpaces.Keys))
                {
                    if (m_KnownSpaces[space] != space.Version)
                    {
                        m_KnownSpaces[space] = space.Version;
                        spaces.Add(space.Name);
                    }
                }
            }
            ChangedData = changes;
            ChangedElementSpaces = spaces.ToArray();
        }

        public override void closeAllData(ref Status status)
        {
            List<ISkeletonObject> objects;
            lock (m_Objects)
            {
                objects = new List<ISkeletonObject>(m_Objects);
            }
            foreach (ISkeletonObject obj in objects)
            {
                release(obj);
            }
        }

        public override void close(ref Status status)
        {
            closeAllData(ref status);
            m_Server.remove(this);
            deactivate();
        }

        internal void serverShutdown()
        {
            try
            {
                m_CallBack.serverShutdown();
            }
            catch (Exception e)
            {
                logger.Warn("serverShutdown", e);
            }
        }
    }
}
