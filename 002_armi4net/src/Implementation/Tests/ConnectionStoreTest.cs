/*
 * Tests ConnectionStore bookkeeping over TCP on a shared SelectReactor. SetUp starts the reactor
 * and builds one TCP transport plus a JSON and a binary packet protocol, which every store in a
 * test shares; registerAll installs them on a store. Stores come only from createConnectionStore,
 * which records them so TearDown can shut each one down before stopping the reactor. The tests
 * read the stores' URI-keyed maps directly to check that listening services and connections are
 * added and later removed.
 */
using System;
using System.Collections.Generic;
using Spring.Threading.Locks;
using NUnit.Framework;
using armi4net.net;
using armi4net.tcp;
using armi4net.jsonenc;
using armi4net.binenc;
using log4net;

namespace armi4net.Implementation.Tests
{
	[TestFixture]
	class ConnectionStoreTest
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// global
		private SelectReactor m_SelectReactor;
		private Config m_Config;

		// transports
		private ITransportProtocol m_TCP;

		// encodings.
		private IPacketProtocol m_JsonRPC;
		private IPacketProtocol m_BinaryEncoding;

		private LinkedList<ConnectionStore> m_listCS;

		[SetUp]
		protected void SetUp()
		{
			if (logger.IsInfoEnabled) logger.Info("SetUp");
			m_SelectReactor = new SelectReactor();
			m_SelectReactor.startProcessing();

			m_Config = new Config();
			IConfig iconfig = m_Config;
			// A 100 ms connect timeout, set before the TCP transport is built from this config.
			iconfig.ConnectTimeout = 100;
			m_TCP = new TCPTransportProtocol(m_SelectReactor, m_Config);

			m_JsonRPC = new armi4net.jsonenc.PacketProtocol();
			m_BinaryEncoding = new armi4net.binenc.PacketProtocol(iconfig.BinaryPacketBufferSize);

			m_listCS = new LinkedList<ConnectionStore>();
		}

		[TearDown]
		protected void TearDown()
		{
			if (logger.IsInfoEnabled) logger.Info("TearDown");

			// Stores are shut down before the reactor stops, because the TCP transport they use
			// was built on that reactor.
			foreach (ConnectionStore cs in m_listCS)
			{
				cs.shutdown();
			}
			m_listCS.Clear();
			m_listCS = null;

			m_BinaryEncoding = null;
			m_JsonRPC = null;

			m_TCP = null;

			m_Config = null;
			m_SelectReactor.stopProcessing();
			m_SelectReactor = null;
		}

		private void registerAll(ConnectionStore connectionStore)
		{
			if (logger.IsInfoEnabled) logger.Info("registerAll");
			connectionStore.registerPacketProtocol(m_JsonRPC);
			connectionStore.registerPacketProtocol(m_BinaryEncoding);
			connectionStore.registerTransportProtocol(m_TCP);
		}

		private ConnectionStore createConnectionStore()
		{
			// Only the config and the resolver are supplied; the other two constructor arguments
			// are null.
			ConnectionStore cs = new ConnectionStore(null, m_Config, null, new DefaultResourceResolver());
			m_listCS.AddLast(cs);
			return cs;
		}

		[Test]
		public void testStartService()
		{
			ConnectionStore cs = createConnectionStore();
			registerAll(cs);
			Assert.AreEqual(0, cs.m_mapURI2ConnectionService.Count);
			// The service map grows by one on listen and drops back to zero on close, so close
			// alone unregisters the service from its store.
			ConnectionService service = cs.startListenService("tcp:///", "");
			Assert.AreEqual(1, cs.m_mapURI2ConnectionService.Count);
			service.close();
			Assert.AreEqual(0, cs.m_mapURI2ConnectionService.Count);
		}

		[Test]
		public void testConnectToService()
		{
			if (logger.IsDebugEnabled) logger.Debug("testConnectToService");

			ConnectionStore cs1 = createConnectionStore();
			registerAll(cs1);
			ConnectionService service = cs1.startListenService("tcp://127.0.0.1/", "");
			Assert.IsNotNull(service);
			string uriOfService = service.LocalURI;

			ConnectionStore cs2 = createConnectionStore();
			registerAll(cs2);
			IBaseConnection connection1 = cs2.obtainConnection(uriOfService, "");
			Assert.IsNotNull(connection1);
			Assert.AreEqual(1, cs2.m_mapURI2Connection.Count);
			Assert.AreEqual(1, cs1.m_mapURI2Connection.Count);
			// The server-side connection is keyed by the client's local URI, and its endpoints
			// mirror the client's: its local URI is the client's remote URI, and its remote URI is
			// the client's local URI.
			IBaseConnection connection2 = cs1.m_mapURI2Connection[connection1.LocalURI];
			Assert.IsNotNull(connection2);
			Assert.AreEqual(connection2.LocalURI, connection1.RemoteURI);
			Assert.AreEqual(connection2.RemoteURI, connection1.LocalURI);

			// close socket
			connection1.shutdown(true, 1000);
			//transport protocol will handle the connection error and the shutdown
			Assert.AreEqual(0, cs2.m_mapURI2Connection.Count);
			System.Threading.Thread.Sleep(100); // during this delay the connection in cs1 is also removed
			Assert.AreEqual(0, cs1.m_mapURI2Connection.Count);

			cs2.shutdown();
			service.close();
			cs1.shutdown();
		}
	}
}
