// Stand-in for the job server (not the server itself): a console program serving the four
// services of the client API of 005 through armi4net.
//   proserver tcp://127.0.0.1:PORT [ws://127.0.0.1:PORT] [--run-ms MS]
// With a ws:// address it also serves the websocket tunnel there. A job runs MS milliseconds
// (default 500). It stops on SIGTERM, Ctrl-C or a line "quit" on redirected input.
using System;
using armi4net;
using WebSocketSharp.Server;

namespace JobServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string uri = Array.Find(args, a => a.StartsWith("tcp://"));
            if (uri == null)
            {
                Console.Error.WriteLine("usage: proserver tcp://HOST:PORT [ws://HOST:PORT] [--run-ms MS]");
                return 2;
            }
            int at = Array.IndexOf(args, "--run-ms");
            int runTimeMs = at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1]) : 500;

            ICore core = ARMI.createInstance(ARMI.createDefaultResourceResolver(), ARMI.createDefaultConfig());
            try
            {
                Jobs jobs = new Jobs(core, runTimeMs);
                register(core, "API-AuthenticationService-1.0", new AuthenticationService(jobs));
                register(core, "API-MessagingService-1.0", new MessagingService(jobs));
                register(core, "API-SessionManagerService-1.0", new SessionManagerService(jobs));
                register(core, "API-StorageService-1.0", new StorageService());
                IConnectionService service = core.startListenService(uri);
                Console.WriteLine("job server stand-in listening on " + service.LocalURI);
                WebSocketServer tunnel = null;
                string wsUri = Array.Find(args, a => a.StartsWith("ws://"));
                if (wsUri != null)
                {
                    Uri backend = new Uri(service.LocalURI);
                    tunnel = new WebSocketServer(wsUri);
                    tunnel.AddWebSocketService(TunnelBridge.Path, () => new TunnelBridge(backend.Host, backend.Port));
                    tunnel.Start();
                    Console.WriteLine("job server stand-in tunnel on " + wsUri + TunnelBridge.Path);
                }
                StandIns.StopSignal.waitForStop();
                tunnel?.Stop();
                return 0;
            }
            finally
            {
                core.shutdown();
            }
        }

        private static void register(ICore core, string name, ISkeletonObject service)
        {
            core.activate(service);
            core.getObjectRegistrar().registerObject(name, service);
        }
    }
}
