// Shared by the stand-ins in stubs/ (engine, job server): how a listening stand-in is stopped.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace StandIns
{
    internal static class StopSignal
    {
        /// <summary>Waits for SIGTERM, Ctrl-C or, on redirected input, a line "quit".</summary>
        internal static void waitForStop()
        {
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
            {
                if (Console.IsInputRedirected)
                {
                    new Thread(() =>
                    {
                        string line;
                        while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
                        {
                        }
                        if (line != null)
                        {
                            stop.Set();
                        }
                    }) { IsBackground = true }.Start();
                }
                stop.WaitOne();
            }
        }
    }
}
