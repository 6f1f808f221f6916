/*
 * Exercises HeartBeatMonitorThread with MockARMIObject as the monitored object and
 * MockHeartbeatMonitorCallback recording each success, fail and cancel event. Each test gets a
 * fresh thread built from a default Config, adds monitors through createMonitor, and blocks on
 * awaitEventCount until the expected number of callbacks arrives or the deadline passes. The mock
 * object's constructor argument sets how many heartbeats succeed before every later one fails, and
 * that fixes the order of events each test asserts. Tests also read the thread's monitor list
 * directly to check that a cancelled monitor is removed.
 */
using System;
using Spring.Threading.Locks;
using NUnit.Framework;
using armi4net.net;
using armi4net.tcp;
using armi4net.HelloWorld;
using armi4net.jsonenc;
using armi4net.binenc;
using log4net;

namespace armi4net.Implementation.Tests
{
	[TestFixture]
	class HeartBeatMonitorThreadTest
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private HeartBeatMonitorThread m_HeartbeatMonitorThread;

		[SetUp]
		protected void SetUp()
		{
			if (logger.IsInfoEnabled) logger.Info("SetUp");
			m_HeartbeatMonitorThread = new HeartBeatMonitorThread(new Config());
		}

		[TearDown]
		protected void TearDown()
		{
			if (logger.IsInfoEnabled) logger.Info("TearDown");
			m_HeartbeatMonitorThread.stopMonitoring();
			m_HeartbeatMonitorThread = null;
		}

		private HeartBeatMonitor createMonitor(MockARMIObject obj, IHeartbeatMonitorCallback hmcb, int nMsPollDelay)
		{
			HeartBeatMonitor hbm = null;
			// Any exception from addMonitor fails the test here, because Assert.Fail throws, so
			// callers never receive a null monitor from this path.
			try
			{
				hbm = m_HeartbeatMonitorThread.addMonitor(obj, obj, // = proxy object
									  hmcb, nMsPollDelay);
			}
			catch (Exception e)
			{
				if (logger.IsWarnEnabled) logger.Warn("createMonitor:", e);
				Assert.Fail("Unexpected exception");
			}

			return hbm;
		}

		/// a monitor added while the thread already runs on an empty list is still polled
		[Test]
		public void testAddWhileRunning()
		{
			// The thread is started before any monitor exists, so this checks that a monitor added
			// to a running, empty thread is still polled. With a limit of 50, the first event must
			// be a success within the default 1000 ms wait.
			m_HeartbeatMonitorThread.startMonitoring();
			MockARMIObject obj = new MockARMIObject(50);
			MockHeartbeatMonitorCallback callback = new MockHeartbeatMonitorCallback();
			createMonitor(obj, callback, 20);

			callback.awaitEventCount(1);
			Assert.IsNotEmpty(callback.m_vectorSuccess, "Success events");
		}

		///test add and cancel
		[Test]
		public void testAddCancel()
		{
			if (logger.IsInfoEnabled) logger.Info("enter testAddCancel");

			MockARMIObject obj = new MockARMIObject(50);
			int POLL_TIME_IN_MS = 0;
			MockHeartbeatMonitorCallback callback = new MockHeartbeatMonitorCallback();

			// The monitor is cancelled before the thread is ever started, yet the single awaited
			// event must be the cancel callback, and the monitor list must be empty.
			HeartBeatMonitor hbmon = createMonitor(obj, callback, POLL_TIME_IN_MS);
			hbmon.cancel();

			callback.awaitEventCount(1);

			Assert.AreEqual(0, m_HeartbeatMonitorThread.m_vectorHeartbeatMonitor.Count, "Monitor count");
			Assert.AreEqual(0, callback.m_vectorSuccess.Count, "Success Count");
			Assert.AreEqual(0, callback.m_vectorFail.Count, "Fail Count");
			Assert.AreEqual(1, callback.m_vectorCancelled.Count, "Cancel Count");
			Assert.AreEqual(obj, callback.m_vectorCancelled[0], "Cancel object");


			if (logger.IsInfoEnabled) logger.Info("leave testAddCancel");
		}


		///test simple start - stop without any heartbeat monitoring
		[Test]
		public void testStartStop()
		{
			if (logger.IsInfoEnabled) logger.Info("enter testStartStop");

			// make Thread runnable
			m_HeartbeatMonitorThread.startMonitoring();
			// No monitors are added; the 100 ms sleep only lets the started thread run before it
			// is stopped.
			System.Threading.Thread.Sleep(100);
			m_HeartbeatMonitorThread.stopMonitoring();

			if (logger.IsInfoEnabled) logger.Info("leave testStartStop");
		}


		///test start, add heartbeat, wait, success callback
		[Test]
		public void testAddCancelRunningSuccess()
		{
			if (logger.IsInfoEnabled) logger.Info("enter testAddCancelRunningSuccess");

			int HEARTBEAT_SUCCESS_BEFORE_FAIL = 50;
			int HEARTBEAT_REQUIRED = 3;
			int POLL_TIME_IN_MS = 150;
			// With a 150 ms poll, three successes take about 450 ms, so the 550 ms cap leaves
			// roughly 100 ms of slack. A limit of 50 keeps every heartbeat in this window a
			// success.
			int MAX_WAIT_TIME_IN_MS = 550;

			// add a heartbeat monitor for mock object
			MockARMIObject obj = new MockARMIObject(HEARTBEAT_SUCCESS_BEFORE_FAIL);
			MockHeartbeatMonitorCallback callback = new MockHeartbeatMonitorCallback();

			HeartBeatMonitor hbmon = createMonitor(obj, callback, POLL_TIME_IN_MS);

			// make Thread runnable
			m_HeartbeatMonitorThread.startMonitoring();
			// wait until some heartbeats succeeded
			callback.awaitEventCount(HEARTBEAT_REQUIRED, MAX_WAIT_TIME_IN_MS);
			// Cancel adds one cancelled event after the three successes, and the monitor list must
			// already be empty when cancel returns.
			hbmon.cancel();

			Assert.AreEqual(0, m_HeartbeatMonitorThread.m_vectorHeartbeatMonitor.Count, "Monitor count");
			Assert.AreEqual(1, callback.m_vectorCancelled.Count, "Cancel Count");
			Assert.AreEqual(0, callback.m_vectorFail.Count, "Fail Count");
			Assert.AreEqual(HEARTBEAT_REQUIRED, callback.m_vectorSuccess.Count, "Success Count");
			Assert.AreEqual(obj, callback.m_vectorSuccess[0], "Success object");
			Assert.AreEqual(obj, callback.m_vectorCancelled[0], "Cancel object");

			m_HeartbeatMonitorThread.stopMonitoring();

			if (logger.IsInfoEnabled) logger.Info("leave testAddCancelRunningSuccess");
		}

		///test start, add heartbeat, wait, cancel, fail callback
		///if cancel is called, no fail will be reported anymore!
		[Test]
		public void testAddCancelRunningFail()
		{
			if (logger.IsInfoEnabled) logger.Info("enter testAddCancelRunningFail");

			int POLL_TIME_IN_MS = 150;
			// A limit of 0 makes the very first heartbeat fail. Setting m_nFailsToCancel to 0
			// makes heartbeatFail return false, since 1 < 0 is false.
			MockARMIObject obj = new MockARMIObject(0);
			MockHeartbeatMonitorCallback callback = new MockHeartbeatMonitorCallback();
			callback.m_nFailsToCancel = 0;

			HeartBeatMonitor hbmon = createMonitor(obj, callback, POLL_TIME_IN_MS);

			// make Thread runnable
			m_HeartbeatMonitorThread.startMonitoring();

			// wait until some heartbeat failures occurred
			callback.awaitEventCount(1);
			Assert.AreEqual(1, callback.m_vectorFail.Count, "Fail Count");

			// The second awaited event is the cancel callback; after it the monitor must be gone
			// from the list and report Abandoned.
			hbmon.cancel();
			// wait until monitor is removed
			callback.awaitEventCount(2);

			Assert.AreEqual(0, m_HeartbeatMonitorThread.m_vectorHeartbeatMonitor.Count, "Monitor count");
			Assert.True(hbmon.Abandoned, "abanoned");
			Assert.AreEqual(0, callback.m_vectorSuccess.Count, "Success Count");
			Assert.AreEqual(1, callback.m_vectorFail.Count, "Fail Count");
			Assert.AreEqual(1, callback.m_vectorCancelled.Count, "Cancel Count");
			Assert.AreEqual(obj, callback.m_vectorFail[0], "Fail object");
			Assert.AreEqual(obj, callback.m_vectorCancelled[0], "Cancel object");

			m_HeartbeatMonitorThread.stopMonitoring();

			if (logger.IsInfoEnabled) logger.Info("leave testAddCancelRunningFail");
		}

		///test start, add heartbeat, mixed success - fail
		///if cancel is called, no fail will be reported anymore!
		[Test]
		public void testAddCancelRunningSuccessFail()
		{
			if (logger.IsInfoEnabled) logger.Info("enter testAddCancelRunningSuccessFail");

			int HEARTBEAT_REQUIRED = 2;
			// A limit of 2 gives success, success, then fail, so three events are awaited before
			// cancelling. After cancel the tally is 2 successes, 1 fail and 1 cancel.
			int HEARTBEAT_SUCCESS_BEFORE_FAIL = HEARTBEAT_REQUIRED;
			int POLL_TIME_IN_MS = 150;

			MockARMIObject obj = new MockARMIObject(HEARTBEAT_SUCCESS_BEFORE_FAIL);
			MockHeartbeatMonitorCallback callback = new MockHeartbeatMonitorCallback();

			HeartBeatMonitor hbmon = createMonitor(obj, callback, POLL_TIME_IN_MS);

			// make Thread runnable
			m_HeartbeatMonitorThread.startMonitoring();

			// wait until some heartbeat failures occurred
			callback.awaitEventCount(HEARTBEAT_REQUIRED + 1 /* first fail*/);

			hbmon.cancel();

			Assert.AreEqual(0, m_HeartbeatMonitorThread.m_vectorHeartbeatMonitor.Count, "Monitor count");
			Assert.AreEqual(1, callback.m_vectorCancelled.Count, "Cancel Count");
			Assert.AreEqual(1, callback.m_vectorFail.Count, "Fail Count");
			Assert.AreEqual(HEARTBEAT_REQUIRED, callback.m_vectorSuccess.Count, "Success Count");
			Assert.AreEqual(obj, callback.m_vectorSuccess[0], "Success object");
			Assert.AreEqual(obj, callback.m_vectorCancelled[0], "Cancel object");

			m_HeartbeatMonitorThread.stopMonitoring();


			if (logger.IsInfoEnabled) logger.Info("leave testAddCancelRunningSuccessFail");
		}
	}
}
