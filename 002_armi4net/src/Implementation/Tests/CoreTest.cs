/*
 * Exercises Core end to end over TCP on the loopback address: creation and shutdown, remote calls
 * between two cores or within one, lookup by name through the remote object register, forwarding
 * through a resource resolver, heartbeat reports when a server goes away, record round trips in
 * both packet encodings, and storing and loading a config. testHelloWorldHelper holds the shared
 * call sequence: it activates a server object, builds its URI or binds it by name, creates a stub
 * on the client core, makes a direct call and a call back into a client object, then deactivates
 * both. Every core comes from createEngine and is shut down in TearDown.
 */
using System;
using System.Collections.Generic;
using log4net;
using Spring.Threading.Locks;
using System.Reflection;
using armi4net.HelloWorld;
using NUnit.Framework;

namespace armi4net.Implementation.Tests
{
  /////
	// Test fixture for Core
  /////	
	[TestFixture]
	class CoreTest
	{
    #region logging

		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region consts

    /// <summary>
    /// Used both as the invocation timeout of each core and as the wait for the server's callback
    /// in testHelloWorldHelper.
    /// </summary>
    private const int invocationTimeout = 100;

    #endregion

    #region variables

    /// <summary>
    /// Keep track of all created Core instances so that
    /// they can all be shutdown after each test.
    /// </summary>
    private LinkedList<Core> m_arrayCore;

    #endregion

		[OneTimeSetUp]
		public void setUpClass()
		{
      log4net.LogManager.GetAllRepositories();
		}

    private Core createEngine()
    {
      DefaultResourceResolver resourceResolver = new DefaultResourceResolver( );
      return this.createEngine( resourceResolver );
    }

    private Core createEngine( IResourceResolver resourceResolver )
    {
      IConfig cfg = new Config();
			cfg.ConnectTimeout = 1000;
			cfg.InvocationTimeout = invocationTimeout;
      Core coreTemp = new Core( resourceResolver, cfg, System.Environment.GetEnvironmentVariables() );
      m_arrayCore.AddLast( coreTemp );
      return coreTemp;
    }

		[OneTimeTearDown]
		public void tearDownClass()
		{
		}

		#region test fixture specific

    [SetUp]
		protected void SetUp()
		{
			if ( logger.IsInfoEnabled ) logger.Info("SetUp");
      this.m_arrayCore = new LinkedList<Core>();
		}

    [TearDown]
		protected void TearDown()
		{
			if ( logger.IsInfoEnabled ) logger.Info("TearDown");
			while (this.m_arrayCore.Count > 0)
			{
				this.m_arrayCore.Last.Value.shutdown();
        this.m_arrayCore.RemoveLast();
			}
      this.m_arrayCore = null;
		}
		#endregion

		#region Support

    /// <summary>
    /// With strName2Bind set, the server object is bound by that name in the server's local store
    /// and the client resolves it through the remote object register at the listen URI; otherwise
    /// the client goes straight to the URI with '?' and the object's local id appended.
    /// resourcePath is appended in both modes, so a redirecting core can see it.
    /// </summary>
    private void testHelloWorldHelper(Core armiCoreSrv, IConnectionService svc, Core armiCoreClt, string strName2Bind, string resourcePath)
		{
		    string strIn = "ThisIsTheInput";
            string strOut = "ThisIsTheOutput";

					/////
					// server realization 
					// HelloServerImpl implements IHelloServer
					/////
					HelloServerImpl helloServerImpl = new HelloServerImpl(strOut);

			// Activate the remote object -- this means that it can
			// accept connections and invocation requests.
			armiCoreSrv.activate(helloServerImpl);

      IObjectRegistrar servIObjectRegistrar = armiCoreSrv.getObjectRegistrar();

		    string strObj2Resolve;
		
		    if (strName2Bind != null)
		    {
		       servIObjectRegistrar.registerObject(strName2Bind, helloServerImpl);
						
		       strObj2Resolve = svc.LocalURI;
          if (resourcePath != null)
          {
            strObj2Resolve += resourcePath;
          }
		    }
		    else
		    {
			    strObj2Resolve = svc.LocalURI  ;
          if (resourcePath != null)
          {
            strObj2Resolve += resourcePath;
          }
		      // For an object id of 7 the URI ends in '?7', which uri2object parses back into the
		      // id.
		      strObj2Resolve += "?" + helloServerImpl.getLocalObjectId();
		    }

			HelloClientImpl helloClientImpl = null;

			IRemoteObject remoteObject = null;
		    
			     if ( strName2Bind != null )
				   {
						/////
						// remote objectstore routing
						IObjectRegister robjRegister = armiCoreClt.getRemoteObjectRegister( strObj2Resolve );
						if ( robjRegister == null )
						{
							throw new InternalException( "remote register not found" );
						}
						remoteObject = robjRegister.lookupRemoteObject( strName2Bind );
		    }
				    else
				    {
				         remoteObject = armiCoreClt.uri2object(strObj2Resolve);

				    }

			// The stub now holds the remote object, so the local reference is cleared.
			IHelloServer helloServer =  armiCoreClt.createStub<IHelloServer> (remoteObject);
	        remoteObject = null;


		    string strReceived = "";
				// invoking local stub --ie. actually causes function to be executed on the service side.
		   
		    strReceived = helloServer.hello(strIn);
		
		    Assert.AreEqual(strIn, helloServerImpl.m_strInput);
		    Assert.AreEqual(strOut, strReceived);
		
		    helloClientImpl = new HelloClientImpl();

			armiCoreClt.activate(helloClientImpl) ;

			helloServerImpl.m_strInput = "";
			// yell hands the client object to the server, which is expected to call back into it;
			// waitHelloCalled blocks for up to invocationTimeout waiting for that call.
			helloServer.yell(strIn, helloClientImpl);

			helloClientImpl.waitHelloCalled( invocationTimeout );
			
			Assert.AreEqual(strIn, helloServerImpl.m_strInput);
			// The callback carries the server's output string into the client object.
			Assert.AreEqual(strOut, helloClientImpl.m_strInput);

			helloClientImpl.deactivate();

		    helloClientImpl = null;

		    if (strName2Bind != null)
		    {
			    // remote bind is released 
					servIObjectRegistrar.unregisterObject( strName2Bind );
		    }

			helloServerImpl.deactivate();
		    
		    helloServerImpl = null;
		}


		#endregion


		[Test]
		public void testCreateShutDown()
		{
			if ( logger.IsInfoEnabled ) logger.Info("testCreateShutDown");

			Assert.NotNull( this.createEngine() );
		}

		[Test]
		public void testHelloWorld()
		{
      Core armiCoreSrv = this.createEngine();
      IConnectionService svc = armiCoreSrv.startListenService("tcp://127.0.0.1/");

      Core armiCoreClt = this.createEngine();
      testHelloWorldHelper(armiCoreSrv, svc, armiCoreClt, null, null);
		}

		[Test]
		public void testHelloWorldColocated()
		{
			Core armiCoreSrv = this.createEngine();
			IConnectionService svc = armiCoreSrv.startListenService("tcp://127.0.0.1/");

            // Client and server are the same core.
            Core armiCoreClt = armiCoreSrv;
            testHelloWorldHelper(armiCoreSrv, svc, armiCoreClt, null, null);
		}

		[Test]
		public void testObjectStore()
		{
      Core armiCoreSrv = this.createEngine();
      IConnectionService svc = armiCoreSrv.startListenService("tcp://127.0.0.1/");

      Core armiCoreClt = this.createEngine();
      testHelloWorldHelper(armiCoreSrv, svc, armiCoreClt, "PietjePuk", null);
		}

		[Test]
		public void testHeartbeatConnectionGone()
		{
      Core armiCoreSrv = this.createEngine();
      IConnectionService svc = armiCoreSrv.startListenService("tcp://127.0.0.1/");
      HelloServerImpl helloServerImpl = new HelloServerImpl("out");
      armiCoreSrv.activate(helloServerImpl);

      Core armiCoreClt = this.createEngine();
      // Shortens the heartbeat poll delay on the client's config so heartbeat events come soon
      // after the monitor is added.
      armiCoreClt.getConfig().HeartbeatPollDelay = invocationTimeout;
      IRemoteObject remoteObject = armiCoreClt.uri2object(svc.LocalURI + "?" + helloServerImpl.getLocalObjectId());
      MockHeartbeatMonitorCallback callback = new MockHeartbeatMonitorCallback();
      armiCoreClt.addHeartbeatMonitor(helloServerImpl, remoteObject, callback);
      // Waits for the first heartbeat event, expected to be a success while the server is still
      // up.
      callback.awaitEventCount(1);
      Assert.AreEqual(1, callback.m_vectorSuccess.Count);

      // The server goes away: its connection closes, and the next ping is reported failed.
      armiCoreSrv.shutdown();
      // Removed so TearDown does not shut this core down a second time.
      m_arrayCore.Remove(armiCoreSrv);
      // Waits, with a limit of 5000, for one event beyond the successes counted so far.
      callback.awaitEventCount(callback.m_vectorSuccess.Count + 1, 5000);
      Assert.AreEqual(1, callback.m_vectorFail.Count);
		}

		[TestCase("binary")]
		[TestCase("json")]
		public void testRecordStoreLoad(string strPacketProtocol)
		{
      Core armiCore = this.createEngine();
      armi4net.binenc.Test.MockRecord stored = new armi4net.binenc.Test.MockRecord(117, 12345, -332343421, 1244554344523234345L);
      byte[] arrayBytes;
      // A round trip through storeRecord and loadRecord with the named protocol must give a record
      // equal to the one stored.
      armiCore.storeRecord(stored, out arrayBytes, strPacketProtocol);
      armi4net.binenc.Test.MockRecord loaded = new armi4net.binenc.Test.MockRecord();
      armiCore.loadRecord(loaded, arrayBytes, strPacketProtocol);
      Assert.AreEqual(stored, loaded);
		}

		[Test]
		public void testHelloWorldForward()
		{
      Core armiCoreSrv = this.createEngine();
      IConnectionService svcSrv = armiCoreSrv.startListenService("tcp://127.0.0.1/");

      Core armiCoreClt = this.createEngine();
      string strResourceExpected = "/HatseFlats";
      // The redirecting core's resolver points at the real server's URI; the client calls the
      // redirecting core with '/HatseFlats' as resource path, and the resolver must record that
      // path.
      RedirectResourceResolver resourceResolverRedirect = new RedirectResourceResolver( svcSrv.LocalURI ); 
      Core armiCoreRedirect = this.createEngine( resourceResolverRedirect );
		    IConnectionService svcRedirect = armiCoreRedirect.startListenService("tcp://127.0.0.1/");
      testHelloWorldHelper(armiCoreSrv, svcRedirect, armiCoreClt, null, strResourceExpected );
      Assert.AreEqual(strResourceExpected, resourceResolverRedirect.m_strRequestedResource );
		}

		[Test]
		public void testShutdownTwice()
		{
			Core armiCore = this.createEngine();
			armiCore.shutdown();
			// The core is already down, so the second shutdown returns without an error.
			armiCore.shutdown();
		}

		[Test]
		public void testResourceFailed()
		{
      // A resolver with no target makes the client's lookup fail.
      RedirectResourceResolver resourceResolver = new RedirectResourceResolver( null ); 
      Core armiCoreSrv = this.createEngine( resourceResolver );
		  IConnectionService svc = armiCoreSrv.startListenService("tcp://127.0.0.1/");

      Core armiClt = this.createEngine();
      try
      {
        armiClt.getRemoteObjectRegister( svc.LocalURI ).lookupRemoteObject("Piet");
        Assert.Fail();
      }
      catch (Exception e)
      {
        string strActualMsg = e.Message;
        string strExpectedMsg = "resource not found";
        // Only the tail of the message is compared, so any prefix before 'resource not found' is
        // accepted; a message no longer than that text is compared whole.
        if (strActualMsg.Length > strExpectedMsg.Length)
        {
          strActualMsg = strActualMsg.Substring(strActualMsg.Length - strExpectedMsg.Length);
        }
        Assert.AreEqual( strExpectedMsg, strActualMsg);
      }
		}

		[Test]
		public void testConfigStoreLoad()
		{
			// Store config and retrieve it again

			string strConfig = "";
			int nValueInput = 12345;
			int nValueOutput = 0;
			Config cfg = new Config( );
			cfg.HeartbeatPollDelay = nValueInput;
			// The stored string is loaded into a fresh Config, which must give back the same
			// heartbeat poll delay.
			strConfig = cfg.store();

			Config cfg2 = new Config();
			cfg2.load(strConfig);

			nValueOutput = cfg2.HeartbeatPollDelay;

			Assert.AreEqual(nValueInput, nValueOutput);
		}

		[Test]
		public void testEmptyConfigLoad()
		{
			// Let the default config load an empty config

			string strConfig = "";
			Config defaultConfig = new Config( );
			
			// Passes as long as loading an empty string does not throw.
			defaultConfig.load(strConfig);
		}
	}
}
