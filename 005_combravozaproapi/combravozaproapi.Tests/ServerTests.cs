using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using NUnit.Framework;

namespace com.bravoza.pro.api.Tests
{
    /// <summary>
    /// Base of the tests of the client API as a caller uses it, against the job-server stand-in
    /// (stubs/proserver) started on free loopback ports for the fixture; a job runs one second
    /// there. Each fixture runs once connected over tcp:// and once over the ws:// tunnel; each
    /// test has a connection of its own.
    /// </summary>
    class JobServerTest
    {
        private readonly string m_Scheme;
        protected Process m_Server;
        protected string m_Endpoint;
        protected Server m_Connection;

        protected JobServerTest(string scheme)
        {
            m_Scheme = scheme;
        }

        internal static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [OneTimeSetUp]
        public void startServer()
        {
            string tcp = "tcp://127.0.0.1:" + freePort();
            string ws = "ws://127.0.0.1:" + freePort();
            m_Endpoint = m_Scheme == "ws" ? ws : tcp;
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "proserver"), tcp + " " + ws + " --run-ms 1000");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            m_Server = Process.Start(info);
            // The stand-in writes a line once it listens, and another once the tunnel is up.
            StringAssert.Contains("listening", m_Server.StandardOutput.ReadLine());
            StringAssert.Contains("tunnel", m_Server.StandardOutput.ReadLine());
        }

        [OneTimeTearDown]
        public void stopServer()
        {
            if (m_Server.HasExited)
            {
                return;
            }
            m_Server.StandardInput.WriteLine("quit");
            if (!m_Server.WaitForExit(20000))
            {
                m_Server.Kill();
            }
        }

        [SetUp]
        public void connect()
        {
            m_Connection = Server.createConnection(new ServerConfig("ann", "secret", "test", m_Endpoint));
        }

        [TearDown]
        public void disconnect()
        {
            m_Connection?.closeConnection();
        }

        /// <summary>The interactor trusts a check of the connection for a minute; let that minute pass.</summary>
        internal static void ageConnectionCheck(JobInteractor interactor)
        {
            typeof(JobInteractor).GetField("lastTimeConnected", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(interactor, DateTime.MinValue);
        }
    }

    [TestFixture("tcp")]
    [TestFixture("ws")]
    class ServerTests : JobServerTest
    {
        public ServerTests(string scheme) : base(scheme)
        {
        }

        internal static JobConfig config(string description)
        {
            return new JobConfig("Planning", "2.1", description,
                new ProcedureCall("Solve", new Parameter(2.5), new StringParameter("fast")));
        }

        private static InteractiveJobEvent next(JobInteractor interactor)
        {
            return interactor.waitForEvent(TimeSpan.FromSeconds(20));
        }

        [Test]
        public void testScheduleWithInteractor()
        {
            JobInteractor interactor = new JobInteractor(100);
            m_Connection.scheduleJob(config("with interactor"), interactor);

            // The stand-in hands the main call back to the client before it completes the job.
            Assert.AreEqual(InteractiveJobEvent.ProcedureCall, next(interactor));
            ProcedureCall call = interactor.firstIncomingProcedureCall();
            Assert.AreEqual("Solve", call.ProcedureName);
            Assert.AreEqual(2.5, ((Parameter)call.ProcedureArguments[0]).Data[0].value);
            Assert.AreEqual("fast", ((StringParameter)call.ProcedureArguments[1]).Data[0].value);
            Assert.AreEqual(InteractiveJobEvent.Finished, next(interactor));
        }

        [Test]
        public void testScheduleWithoutInteractorAndRefresh()
        {
            Job job = m_Connection.scheduleJob(config("without interactor"));
            DateTime until = DateTime.Now.AddSeconds(20);
            do
            {
                System.Threading.Thread.Sleep(100);
                job.refresh();
            }
            while (!job.hasEnded() && DateTime.Now < until);
            Assert.AreEqual(SessionState.FINISHED, job.Status);
        }

        [Test]
        public void testInjectQueueAndStop()
        {
            JobInteractor interactor = new JobInteractor(100);
            Job job = m_Connection.scheduleJob(config("steered"), interactor);
            Assert.AreEqual(InteractiveJobEvent.ProcedureCall, next(interactor));
            interactor.inject(new ProcedureCall("Report", new StringParameter("now")));
            interactor.queue(new ProcedureCall("Export", new Parameter(1.0)));
            interactor.stopSolve();
            interactor.stopTask();

            // The stopped main procedure comes back as an error, then the job finishes.
            Assert.AreEqual(InteractiveJobEvent.Error, next(interactor));
            Assert.AreEqual(InteractiveJobEvent.Finished, next(interactor));
            job.refresh();
            Assert.AreEqual(SessionState.INTERRUPTED, job.Status);
            Assert.True(job.hasEnded());
        }

        [Test]
        public void testListTerminateAndDelete()
        {
            Job job = m_Connection.scheduleJob(config("listed"));
            Job listed = m_Connection.getCurrentJobs().Single(j => j.SessionId == job.SessionId);
            Assert.AreEqual("Planning 2.1", listed.App);
            Assert.AreEqual("listed", listed.Description);
            Assert.AreEqual("ann@test", listed.Owner);
            Assert.That(listed.Created, Is.EqualTo(DateTime.Now).Within(TimeSpan.FromMinutes(1)));
            Assert.AreEqual(TimeSpan.Zero, listed.QueueTime);

            JobInteractor interactor = new JobInteractor(100);
            listed.JobInteractor = interactor;
            listed.terminate();
            // This interactor did not send the main call, so its end shows as Finished only.
            Assert.AreEqual(InteractiveJobEvent.Finished, next(interactor));
            listed.refresh();
            Assert.AreEqual(SessionState.INTERRUPTED, listed.Status);

            listed.delete();
            Assert.False(m_Connection.getCurrentJobs().Any(j => j.SessionId == job.SessionId));
        }

        [Test]
        public void testConnectionClosedMidJob()
        {
            JobInteractor interactor = new JobInteractor(100);
            m_Connection.scheduleJob(config("closed"), interactor);
            Assert.AreEqual(InteractiveJobEvent.ProcedureCall, next(interactor));
            m_Connection.closeConnection();
            m_Connection = null;
            ageConnectionCheck(interactor);
            Assert.AreEqual(InteractiveJobEvent.Error, next(interactor));
            Assert.AreEqual("Connection lost", interactor.firstIncomingError());
        }

        [Test]
        public void testTicketKeptUntilItExpires()
        {
            // The stand-in hands out a new ticket at each login.
            object provider = typeof(Server).GetField("serviceProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Connection);
            PropertyInfo ticket = provider.GetType().GetProperty("proTicket", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.AreEqual(ticket.GetValue(provider), ticket.GetValue(provider));
        }

        [Test]
        public void testNothingListening()
        {
            Assert.Throws<RuntimeException>(() =>
                Server.createConnection(new ServerConfig("ann", "secret", "test", "tcp://127.0.0.1:" + freePort())));
        }
    }

    [TestFixture("tcp")]
    [TestFixture("ws")]
    class ConnectionLostTests : JobServerTest
    {
        public ConnectionLostTests(string scheme) : base(scheme)
        {
        }

        [Test]
        public void testServerGoneMidJob()
        {
            JobInteractor interactor = new JobInteractor(100);
            m_Connection.scheduleJob(ServerTests.config("lost"), interactor);
            Assert.AreEqual(InteractiveJobEvent.ProcedureCall, interactor.waitForEvent(TimeSpan.FromSeconds(20)));
            m_Server.Kill();
            m_Server.WaitForExit();
            // Time for the client to see the connection close; a ping sent before that gets no
            // answer and counts as lost only after the invocation timeout.
            System.Threading.Thread.Sleep(500);

            ageConnectionCheck(interactor);
            Assert.AreEqual(InteractiveJobEvent.Error, interactor.waitForEvent(TimeSpan.FromSeconds(20)));
            Assert.AreEqual("Connection lost", interactor.firstIncomingError());
        }
    }
}
