// Stand-in for the modelling engine (not the engine itself): the host program the SDK starts.
//   renrora_a3host --service [--logcfg FILE] ...   started by the SDK as its child process
//   renrora_a3host tcp://127.0.0.1:PORT             listens there for BRAVOZA.openSession(URI, ...)
//   renrora_a3host --prepare-engine-folder DIR      makes DIR an engine folder the SDK accepts
// Either way it serves the object "Server" through armi4net and the rapi4net skeletons. A listening
// stand-in stops on SIGTERM, Ctrl-C or a line "quit" on redirected input, telling its sessions.
using System;
using System.IO;
using armi4net;
using Bravoza.core;
using log4net.Config;

namespace EngineStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--logcfg");
            if (at >= 0 && at + 1 < args.Length)
            {
                XmlConfigurator.Configure(new FileInfo(args[at + 1]));
            }
            at = Array.IndexOf(args, "--prepare-engine-folder");
            if (at >= 0 && at + 1 < args.Length)
            {
                prepareEngineFolder(args[at + 1]);
                return 0;
            }

            // One dispatcher thread: the engine handles a client's calls in the order they are sent,
            // so a read after a write sees the write.
            armi4net.IConfig config = ARMI.createDefaultConfig();
            config.DispatcherThreads = 1;
            ICore core = ARMI.createInstance(ARMI.createDefaultResourceResolver(), config);
            EngineServer server = new EngineServer();
            try
            {
                if (Array.IndexOf(args, "--service") >= 0)
                {
                    return core.run(new EngineSlave(server));
                }
                string uri = Array.Find(args, a => a.Contains("://"));
                if (uri == null)
                {
                    Console.Error.WriteLine("usage: renrora_a3host --service | tcp://HOST:PORT | --prepare-engine-folder DIR");
                    return 2;
                }
                serve(core, server, uri);
                return 0;
            }
            finally
            {
                core.shutdown();
            }
        }

        /// <summary>Creates DIR/Bin with an empty engine library, as HostProcessStartInfo checks for.</summary>
        private static void prepareEngineFolder(string folder)
        {
            string bin = Path.Combine(folder, "Bin");
            Directory.CreateDirectory(bin);
            File.WriteAllBytes(Path.Combine(bin, HostProcessStartInfo.EngineLibraryFile), new byte[0]);
        }

        private static void register(ICore core, EngineServer server)
        {
            core.activate(server);
            core.getObjectRegistrar().registerObject("Server", server);
        }

        private static void serve(ICore core, EngineServer server, string uri)
        {
            register(core, server);
            IConnectionService service = core.startListenService(uri);
            Console.WriteLine("engine stand-in listening on " + service.LocalURI);

            StandIns.StopSignal.waitForStop();
            server.shutdown();
        }

        private class EngineSlave : ISlaveProcess
        {
            private readonly EngineServer m_Server;

            internal EngineSlave(EngineServer server)
            {
                m_Server = server;
            }

            public void onActivateServices(ICore theCore)
            {
                register(theCore, m_Server);
            }

            public void onDeactivateServices(ICore theCore)
            {
            }

            public void onMasterHeartbeat()
            {
            }

            public void onMasterHeartbeatFail()
            {
            }
        }
    }
}
