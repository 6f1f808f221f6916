using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;

namespace Bravoza.EndToEnd
{
    /// <summary>
    /// Base of the end-to-end tests: sessions opened through BRAVOZA.openSession against the
    /// engine stand-in (stubs/engine), whose host program lies beside the tests, as a caller opens
    /// them. Each test reads its own copy of model.txt, so what one test writes no other sees.
    /// </summary>
    class EngineTest
    {
        private static string HostFolder = AppContext.BaseDirectory;
        /// <summary>The fixture's temporary folder: the engine folder and the copies of the model.</summary>
        private string m_Temp;
        internal string EngineFolder;

        [OneTimeSetUp]
        public void prepareEngineFolder()
        {
            m_Temp = Path.Combine(Path.GetTempPath(), "bravoza-e2e-" + Guid.NewGuid().ToString("N"));
            EngineFolder = Path.Combine(m_Temp, "engine");
            Directory.CreateDirectory(Path.Combine(EngineFolder, "Bin"));
            File.WriteAllBytes(Path.Combine(EngineFolder, "Bin", Bravoza.core.HostProcessStartInfo.EngineLibraryFile), new byte[0]);
        }

        [OneTimeTearDown]
        public void removeTemporaryFiles()
        {
            Directory.Delete(m_Temp, true);
        }

        internal string projectCopy()
        {
            string copy = Path.Combine(m_Temp, Guid.NewGuid().ToString("N") + ".txt");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "EndToEnd", "model.txt"), copy);
            return copy;
        }

        internal static IConfig config()
        {
            IConfig config = BRAVOZA.createDefaultConfig();
            config.HostFolder = HostFolder;
            return config;
        }

        /// <summary>A session on a child engine the SDK starts, over a fresh copy of the model.</summary>
        internal ISession openChild()
        {
            return BRAVOZA.openSession(EngineFolder, projectCopy(), config());
        }

        /// <summary>Starts the stand-in listening on a free loopback port; uri is its address.</summary>
        internal static Process startEngine(out string uri)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            uri = "tcp://127.0.0.1:" + port;
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(HostFolder, "renrora_a3host"), uri);
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            Process engine = Process.Start(info);
            // The stand-in writes its address once it listens.
            StringAssert.Contains("listening", engine.StandardOutput.ReadLine());
            return engine;
        }

        internal static void stopEngine(Process engine)
        {
            engine.StandardInput.WriteLine("quit");
            if (!engine.WaitForExit(20000))
            {
                engine.Kill();
            }
        }
    }

    /// <summary>A test with a session on a child engine of its own, opened before and closed after it.</summary>
    class SessionTest : EngineTest
    {
        protected ISession m_Session;

        [SetUp]
        public void open()
        {
            m_Session = openChild();
        }

        [TearDown]
        public void close()
        {
            m_Session.close();
        }
    }
}
