/*
 * NUnit tests that start and stop a SelectReactor and register and unregister mock listen and
 * socket services on a loopback TCP port, checking the subscriber count after each change.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;

namespace armi4net.net
{
    [TestFixture]
    class SelectReactorTest
    {
		[SetUp]
		protected void SetUp()
		{
		}

		[Test]
		public void testStartStop()
		{
			// Two rounds check that a new reactor can start and stop after a previous one has shut
			// down.
			for (int i = 0; i < 2; i++)
			{
				SelectReactor reactor = new SelectReactor();
				reactor.startProcessing();
				Thread.Sleep(100);
				reactor.stopProcessing();
			}
		}

		[Test]
		public void testListenServiceStartStop()
		{
			URI uri = new URI("tcp://127.0.0.1:3421");
			SelectReactor reactor = new SelectReactor();
			reactor.startProcessing();
			MockListenService mockListenService = new MockListenService();
			mockListenService.startListening(uri);
			reactor.registerSubscriber(mockListenService);
			// registerSubscriber returns only after the loop has run the add, so the count is
			// already updated here.
			Assert.AreEqual(1, reactor.SubscriberCount);
			reactor.unregisterSubscriber(mockListenService);
			mockListenService.stopListening();
			Assert.AreEqual(0, reactor.SubscriberCount);
			reactor.stopProcessing();
		}

		[Test]
		public void testListenServiceStartStopWithAccept()
		{
			URI uri = new URI("tcp://127.0.0.1:3421");
			// Both rounds use port 3421, so each round closes its sockets and stops listening
			// before the next one starts.
			for (int i = 0; i < 2; i++)
			{
				SelectReactor reactor = new SelectReactor();
				reactor.startProcessing();
				MockListenService mockListenService = new MockListenService();
				mockListenService.startListening(uri);
				reactor.registerSubscriber(mockListenService);
				IPEndPoint rep = Tools.Uri2EndPoint(uri);
				Socket socket = new Socket(rep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				socket.Connect(rep);
				socket.Blocking = false;
				MockSocketService mockSocketService = new MockSocketService(socket);
				reactor.registerSubscriber(mockSocketService);
				// The pause gives the reactor thread time to select and dispatch events for the
				// connected socket before it is unregistered.
				Thread.Sleep(100);
				reactor.unregisterSubscriber(mockSocketService);
				mockSocketService.m_Socket.Close();
				mockListenService.m_AcceptedSocket.Close();
				reactor.unregisterSubscriber(mockListenService);
				mockListenService.stopListening();
				reactor.stopProcessing();
			}
		}
    }
}
