/*
 * Builds and owns one remoting engine: the constructor creates the object registry, dispatcher
 * pool, local object store, connection store, select reactor, TCP transport, JSON and binary
 * packet protocols, heartbeat monitor, child process factory and remote object store manager, and
 * starts the ones that run. All of these parts live in one Impl holder, which is published to
 * m_pImpl under m_Lock only after every step has run. Most public methods take a field-by-field
 * copy of that holder under the lock through getImpl, then work on the copy with the lock
 * released. shutdownInternal clears m_pImpl and stops the parts roughly in reverse order of
 * creation, so after shutdown every call that goes through getImpl throws InternalException.
 */
using System;
using System.Collections;
using System.Threading;
using Spring.Threading.Locks;
using System.Reflection;
using armi4net.HelloWorld;
using armi4net.net;
using armi4net.jsonenc;
using armi4net.binenc;
using armi4net.tcp;

namespace armi4net.Implementation
{
	/////
	// Core implementation class
	/////	
	class Core : ICore
  {
    /// <summary>
    /// Holder for every engine part; the one in m_pImpl is never edited after it is published, only
    /// copied or replaced as a whole, so a copy a caller holds stays consistent.
    /// </summary>
    private class Impl
    {
      internal DispatcherPool m_DispatcherPool;
      internal ObjectRegistry m_ObjectRegistry;
      internal ConnectionStore m_ConnectionStore;
      internal LocalObjectStore m_LocalObjectStore;
      internal RemoteObjectStoreManager m_RemoteObjectStoreManager;
      internal SelectReactor m_SelectReactor;
      internal ITransportProtocol m_TCP;
      internal IPacketProtocol m_Json;
      internal IPacketProtocol m_Binary;
      internal HeartBeatMonitorThread m_HeartbeatMonitorThread;
      internal IConfig m_Config;
      internal ChildProcessFactory m_ChildProcessFactory;
      internal IDictionary m_Environment;

      internal Impl()
      {
      }
      // Copy constructor that does a bitwise copy
      internal Impl( Impl otherImpl )
      {
        // Only references are copied, so both holders point to the same part objects: nulling a
        // field on a copy, as shutdownInternal does, leaves m_pImpl untouched, while calls such as
        // terminate act on the shared object.
        this.m_DispatcherPool = otherImpl.m_DispatcherPool;
        this.m_ObjectRegistry = otherImpl.m_ObjectRegistry;
        this.m_ConnectionStore = otherImpl.m_ConnectionStore;
        this.m_LocalObjectStore = otherImpl.m_LocalObjectStore;
        this.m_RemoteObjectStoreManager = otherImpl.m_RemoteObjectStoreManager;
        this.m_SelectReactor = otherImpl.m_SelectReactor;
        this.m_TCP = otherImpl.m_TCP;
        this.m_Json = otherImpl.m_Json;
        this.m_Binary = otherImpl.m_Binary;
        this.m_HeartbeatMonitorThread = otherImpl.m_HeartbeatMonitorThread;
        this.m_Config = otherImpl.m_Config;
        this.m_ChildProcessFactory = otherImpl.m_ChildProcessFactory;
        this.m_Environment = otherImpl.m_Environment;
      }
    }

    /// <summary>
    /// Guards only reads and writes of m_pImpl; outside the constructor it is held just long enough
    /// to copy or clear the holder, never while parts are stopped.
    /// </summary>
    private ILock m_Lock;

    /// <summary>
    /// Null until the constructor finishes and again after shutdown; getImpl treats null as not
    /// usable.
    /// </summary>
    private Impl m_pImpl;

#region Logging

		static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

#endregion

		internal Core( IResourceResolver resourceResolver, IConfig config, IDictionary env )
		{
			if (logger.IsDebugEnabled) logger.Debug("ctor");
      /////
      this.m_Lock = new ReentrantLock( true );
      // The lock is held for the whole build, and m_pImpl is assigned only at the very end, so if
      // any step throws, the exception propagates and m_pImpl stays null.
      this.m_Lock.Lock();
      try 
      {
        Impl tmpImpl = new Impl();

        if (logger.IsDebugEnabled) logger.Debug("Initializing Configuration");
        tmpImpl.m_Config = config;
        tmpImpl.m_Environment = env;

        if (logger.IsDebugEnabled) logger.Debug("Creating ObjectRegistry");
        tmpImpl.m_ObjectRegistry = new ObjectRegistry( this );

        if (logger.IsDebugEnabled) logger.Debug("Creating Dispatcher Pool");
        tmpImpl.m_DispatcherPool = new DispatcherPool();
      
        if (logger.IsDebugEnabled) logger.Debug("Creating Local ObjectStore");
        tmpImpl.m_LocalObjectStore = new LocalObjectStore();

        if (logger.IsDebugEnabled) logger.Debug("Creating ConnectionStore");
        // The connection store takes the dispatcher pool and the config, so both must exist before
        // this step.
        tmpImpl.m_ConnectionStore = new ConnectionStore(this, tmpImpl.m_Config, tmpImpl.m_DispatcherPool, resourceResolver);

        if (logger.IsDebugEnabled) logger.Debug("Starting Dispatcher Threads");
        // Dispatcher threads start with the count taken from the config, before the root object is
        // registered.
        tmpImpl.m_DispatcherPool.startProcessing(this, tmpImpl.m_Config.DispatcherThreads);
      
        if (logger.IsDebugEnabled) logger.Debug("Registering the root object for remote invocation");
        // The local object store is registered as the root object under the fixed id -1.
        tmpImpl.m_ObjectRegistry.register(-1, tmpImpl.m_LocalObjectStore);

        if (logger.IsDebugEnabled) logger.Debug("Creating and starting the SelectReactor");
        tmpImpl.m_SelectReactor = new SelectReactor(20000) ;
        // The reactor is started before the TCP transport that is built on it.
        tmpImpl.m_SelectReactor.startProcessing();

        if (logger.IsDebugEnabled) logger.Debug("Creating and registering TCP Transport protocol");
        tmpImpl.m_TCP = new armi4net.tcp.TCPTransportProtocol(tmpImpl.m_SelectReactor, tmpImpl.m_Config) ;
        tmpImpl.m_ConnectionStore.registerTransportProtocol(tmpImpl.m_TCP);

        if (logger.IsDebugEnabled) logger.Debug("Creating and registering JsonEncoding Packet protocol");
        tmpImpl.m_Json = new armi4net.jsonenc.PacketProtocol();
        // Protocols are registered with the connection store, which storeRecord and loadRecord
        // later ask for a protocol by name.
        tmpImpl.m_ConnectionStore.registerPacketProtocol(tmpImpl.m_Json);

        if (logger.IsDebugEnabled) logger.Debug("Creating and registering BinaryEncoding Packet protocol");
        tmpImpl.m_Binary = new armi4net.binenc.PacketProtocol(tmpImpl.m_Config.BinaryPacketBufferSize);
        tmpImpl.m_ConnectionStore.registerPacketProtocol(tmpImpl.m_Binary);

        if (logger.IsDebugEnabled) logger.Debug("Initializing HeartbeatMonitorThread");
        tmpImpl.m_HeartbeatMonitorThread = new HeartBeatMonitorThread(tmpImpl.m_Config);
        tmpImpl.m_HeartbeatMonitorThread.startMonitoring();

        if (logger.IsDebugEnabled) logger.Debug("Starting ChildProcessFactory");
        tmpImpl.m_ChildProcessFactory = new ChildProcessFactory(this, "SlaveDriver");

        if (logger.IsDebugEnabled) logger.Debug("Creating Remote ObjectStore Manager");
        tmpImpl.m_RemoteObjectStoreManager = new RemoteObjectStoreManager(this);

        // Get the product and version information
        ProductVersion.Info pvInfo = new ProductVersion.Info();
        if ( logger.IsInfoEnabled ) logger.InfoFormat( "ARMI{0}", pvInfo.getDescription() );         

        // From here on getImpl succeeds; until then any call through it throws.
        this.m_pImpl = new Impl(tmpImpl);
      }
      finally
      {
        this.m_Lock.Unlock();
      }
    }

    /// <summary>
    /// Runs in two locked phases: a snapshot used to stop the child process factory, then a second
    /// check that clears m_pImpl. Each phase returns at once if m_pImpl is already null, so a
    /// second shutdown does nothing. The parts are then stopped from the local copy with no lock
    /// held, and bFlushMessages only reaches ConnectionStore.shutdown.
    /// </summary>
    private void shutdownInternal(bool bFlushMessages)
    {
      if (logger.IsDebugEnabled) logger.Debug("shutdownInternal('"+bFlushMessages+"')");

      // Get a copy of the implementation without affecting
      // the state of the public interface.
      Impl pImpl = null;
      this.m_Lock.Lock();
      try {
        if (this.m_pImpl == null) return;
        pImpl = new Impl( this.m_pImpl );
      } finally {
        this.m_Lock.Unlock();
      }

      // Making sure no more subprocesses will be started
      if (logger.IsDebugEnabled) logger.Debug("Stopping ChildProcessFactory");
      // m_pImpl is still published during this step, so other calls through getImpl keep working
      // until the second phase clears it.
      pImpl.m_ChildProcessFactory.terminate();
      pImpl.m_ChildProcessFactory = null;

      // Change the state of the public interface to indicate that 
      // it is deinitialized.
      Impl tmpImpl = null;
      this.m_Lock.Lock();
      try {
        // Checked again because another shutdown may have cleared the holder while the lock was
        // released.
        if (this.m_pImpl == null) return;

        tmpImpl = new Impl( this.m_pImpl );
        // From here getImpl throws for every caller, and the parts below are reached only through
        // tmpImpl.
        this.m_pImpl = null;
      } finally {
        this.m_Lock.Unlock();
      }

      if (logger.IsDebugEnabled) logger.Debug("Stopping RemoteObjectStoreManager");
      tmpImpl.m_RemoteObjectStoreManager.terminate();
      tmpImpl.m_RemoteObjectStoreManager = null;

      if (logger.IsDebugEnabled) logger.Debug("deinitializing HeartbeatMonitorThread");
      tmpImpl.m_HeartbeatMonitorThread.stopMonitoring();
      tmpImpl.m_HeartbeatMonitorThread = null;

      // Terminate all connections and their associated services gracefully
      if (logger.IsDebugEnabled) logger.Debug("Terminating all (still) exisiting connections and services");
      // Connections are shut down while the reactor and the dispatcher threads are still running;
      // both are stopped further down.
      tmpImpl.m_ConnectionStore.shutdown(bFlushMessages);

      if (logger.IsDebugEnabled) logger.Debug("releasing BinaryEncoding Packet protocol");
      tmpImpl.m_Binary = null;

      if (logger.IsDebugEnabled) logger.Debug("releasing JsonEncoding Packet protocol");
      tmpImpl.m_Json = null;

      if (logger.IsDebugEnabled) logger.Debug("releasing HTTPS Transport protocol");

      if (logger.IsDebugEnabled) logger.Debug("releasing TCP Transport protocol");
      tmpImpl.m_TCP = null;

      if (logger.IsDebugEnabled) logger.Debug("stopping and releasing SelectReactor");
      tmpImpl.m_SelectReactor.stopProcessing();
      tmpImpl.m_SelectReactor = null;

      if (logger.IsDebugEnabled) logger.Debug("Unregistering local ObjectStore object");
      // The registry is terminated before the root store is unregistered, and the dispatcher pool
      // stops only after both.
      tmpImpl.m_ObjectRegistry.terminate();
      tmpImpl.m_ObjectRegistry.unregister(tmpImpl.m_LocalObjectStore);

      // Shutdown the dispatcher threads.
      if (logger.IsDebugEnabled) logger.Debug("Stopping dispatcher threads");
      tmpImpl.m_DispatcherPool.stopProcessing();

      if (logger.IsDebugEnabled) logger.Debug("Destroying ConnectionStore");
      tmpImpl.m_ConnectionStore = null;

      if (logger.IsDebugEnabled) logger.Debug("Destroying dispatcher pool");
      tmpImpl.m_DispatcherPool = null;

      if (logger.IsDebugEnabled) logger.Debug("Destroying ObjectRegistry");
      tmpImpl.m_ObjectRegistry = null; 
    }

		/// <summary>
		/// Returns a copy made under the lock so the caller can use the parts without holding
		/// m_Lock; it throws InternalException whenever m_pImpl is null, before construction
		/// finishes or after shutdown.
		/// </summary>
		private Impl getImpl()
		{
      Impl pImpl = null;
      this.m_Lock.Lock();
      try {
        if (this.m_pImpl == null) throw new InternalException("core was already deinitialized or not yet initialized");
          pImpl = new Impl( this.m_pImpl );
      } finally {
        this.m_Lock.Unlock();
      }
      return pImpl;
		}

		#region ICore Members

		public void shutdown()
		{
			this.shutdownInternal( false );
		}

		public void flushAndShutdown()
		{
			this.shutdownInternal( true );
		}

		/// <summary>
		/// Splits the URI into a connection address made of scheme, '://', authority and path, and
		/// an object id taken from the query after its leading '?'. For a query of '?42', strRes is
		/// '42' and the id is 42; with no query strRes stays empty and Int32.Parse throws, which,
		/// like any other parse error, is logged and rethrown as InvalidUseException. An id of 0 or
		/// a null connection gives null instead of a remote object.
		/// </summary>
		public IRemoteObject uri2object(string strURI, string strOptions)
		{
			if (logger.IsDebugEnabled) logger.Debug("uri2object('"+strURI+"', '"+strOptions+"')");

			Impl pImpl = this.getImpl();

			string strTemp = null;
			int nObjectId = 0;

			try 
			{
				URI uriTemp = null ;

				uriTemp = new URI(strURI);

				strTemp = uriTemp.Scheme ;
				strTemp += "://";
				strTemp += uriTemp.Authority ;
				strTemp += uriTemp.AbsolutePath;

				string strRes = "";
				if (uriTemp.Query.Length >= 1 && uriTemp.Query[0] == '?')
				{
					strRes = uriTemp.Query.Substring(1);
				}
				nObjectId = Int32.Parse(strRes);

			}
			catch (Exception e)
			{
				if (logger.IsErrorEnabled) logger.Error("uri2object: ",e);
				throw new InvalidUseException("uri2object:", e);
			}

			Connection connection = pImpl.m_ConnectionStore.obtainConnection(strTemp, strOptions);

			if (nObjectId != 0 && connection != null)
			{
				return new RemoteObject(nObjectId, connection);
			}
			return null;					
		}

		public IRemoteObject uri2object(string strURI)
		{
			if (logger.IsDebugEnabled) logger.Debug("uri2object('"+strURI+"')");

			return this.uri2object( strURI, null );
		}

 		public void activate(ISkeletonObject hostedObj)
		{
			if (logger.IsDebugEnabled) logger.Debug("activate");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// Registers the object with the registry; once the core is shut down, getImpl throws
			// first.
			pImpl.m_ObjectRegistry.register( hostedObj );
		}

		public void deactivate(ISkeletonObject hostedObj)
		{
			if (logger.IsDebugEnabled) logger.Debug("deactivate");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			pImpl.m_ObjectRegistry.unregister( hostedObj );
		}

		public IConnectionService startListenService(string strBindURI, string strBindOptions)
		{
			if (logger.IsDebugEnabled) logger.Debug("startListenService('"+strBindURI+"', '"+strBindOptions+"')");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			return pImpl.m_ConnectionStore.startListenService( strBindURI, strBindOptions );
		}

		public IConnectionService startListenService(string strBindURI)
		{
			if (logger.IsDebugEnabled) logger.Debug("startListenService('"+strBindURI+"')");

			return this.startListenService(strBindURI, null);
		}

		public IConnectionService getListenService(string strBindURI)
		{
			if (logger.IsDebugEnabled) logger.Debug("getListenService('"+strBindURI+"')");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			return pImpl.m_ConnectionStore.getListenService( strBindURI );
		}

		public void stopListenServices()
		{
			if (logger.IsDebugEnabled) logger.Debug("stopListenServices()");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// Passes true through to the connection store.
			pImpl.m_ConnectionStore.stopListenServices(true);
		}

		public IObjectRegister getRemoteObjectRegister(string strURI, string strOptions)
		{
			if (logger.IsDebugEnabled) logger.Debug("getRemoteObjectRegister");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// Looks up a remote object store at the given URI through the manager created by the
			// constructor.
			return pImpl.m_RemoteObjectStoreManager.getRemoteObjectStore(strURI, strOptions );
		}

		public IObjectRegister getRemoteObjectRegister(string strURI)
		{
			return getRemoteObjectRegister(strURI, null);
		}

		public IObjectRegistrar getObjectRegistrar()
		{
			if (logger.IsDebugEnabled) logger.Debug("getObjectRegistrar");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// Returns the same local object store that was registered as the root object under id
			// -1.
			return pImpl.m_LocalObjectStore;
		}

		public IHeartbeatMonitor addHeartbeatMonitor(IObject theObject, IRemoteObject remoteObject, IHeartbeatMonitorCallback hmcb)
		{
			if (logger.IsDebugEnabled) logger.Debug("addHeartbeatMonitor");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// The monitor is added to the heartbeat thread that was started in the constructor.
			return pImpl.m_HeartbeatMonitorThread.addMonitor( theObject, remoteObject, hmcb );
		}

		public void storeRecord(IRecord record, out byte[] arrayBytes, string strPacketProtocol)
		{
			if (logger.IsDebugEnabled) logger.Debug("storeRecord");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// The packet protocol is looked up by its name in the connection store; the tests use
			// 'binary' and 'json'.
			pImpl.m_ConnectionStore.getPacketProtocol(strPacketProtocol).storeRecord( record, out arrayBytes);
		}

		public void loadRecord(IRecord record, byte[] arrayBytes, string strPacketProtocol)
		{
			if (logger.IsDebugEnabled) logger.Debug("loadRecord");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			pImpl.m_ConnectionStore.getPacketProtocol(strPacketProtocol).loadRecord(record, arrayBytes);
		}

		public IConfig getConfig()
		{
			if (logger.IsDebugEnabled) logger.Debug("getConfig");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			return pImpl.m_Config;
		}

    public IChildProcessFactory getChildProcessFactory() 
    {
      if (logger.IsDebugEnabled) logger.Debug("getChildProcessFactory");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			return pImpl.m_ChildProcessFactory;
    }

    /// <summary>
    /// Rejects a null slaveProcess before touching the core, then runs a BaseSlave that gets the
    /// environment dictionary given to the constructor, and returns its result.
    /// </summary>
    public int run(ISlaveProcess slaveProcess)
    {
      if (logger.IsDebugEnabled) logger.Debug("run");

      if ( slaveProcess == null )
      {
        throw new InvalidUseException("ICore::run: argument 'slaveProcess' should not be null" );
      }

      // Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

      int returnValue;

			BaseSlave theSlave = new BaseSlave( this, slaveProcess, pImpl.m_Environment );
      returnValue = theSlave.run();
      return returnValue;
    }

		#endregion

		private IRemoteObject createRemoteObject( IConnection connection, int remoteObjectId )
		{
			// Gives null for a null connection or an id of 0, the same rule uri2object applies.
			if (connection != null && remoteObjectId != 0)
			{
				return new RemoteObject( remoteObjectId, (Connection)connection );
			}
			return null;
		}

    /////
		// Extract an invocation stub (i.e. an IObject)
    /////	
		public void extractStub<T>( IPacketExtractor pe, int id, ref T val ) where T : IObject
		{
			int nTemp = 0;
			pe.extractInt(id, ref  nTemp);
			IRemoteInvocationContext context = DirectDispatch.getRemoteInvocationContext(); 
			if (context == null) throw new InternalException("no active connection context");
			IConnection connection = context.Connection;
			IRemoteObject robj = this.createRemoteObject(connection, nTemp);
			val = this.createStub<T>( robj );
		}
		
		/// <summary>
		/// Finds the stub class by name in the interface's assembly: for IHelloServer the short
		/// name becomes HelloServerStub, and that text replaces the short name inside the full type
		/// name. The stub needs a public constructor taking an IRemoteObject; if the type or that
		/// constructor is missing, GetType or GetConstructor returns null and the call fails with
		/// NullReferenceException.
		/// </summary>
		public T createStub<T>( IRemoteObject robj ) where T : IObject
    {
			// Getting the Stub type from the interface type by removing the leading I and adding Stub
			// gets us the Stub type
			Type interfaceType = typeof( T );
			string strInterfaceName = interfaceType.Name;
			string strStubName = strInterfaceName.Substring( 1 );
			strStubName += "Stub";
																						
			return (T )interfaceType.Assembly.GetType( interfaceType.FullName.Replace( strInterfaceName, strStubName ) ).GetConstructor( new Type[] { typeof(IRemoteObject) } ).Invoke( new Object[] {robj} );
		}

		internal ISkeletonObject getHostedObject(int objectId)
		{
			if (logger.IsDebugEnabled) logger.Debug("activate");

			// Get a copy of the implementation without affecting
			// the state of the public interface.
			Impl pImpl = this.getImpl();

			// Looks up an activated object by its id; once the core is shut down, getImpl throws
			// first.
			return pImpl.m_ObjectRegistry.getHostedObject( objectId );
		}
	}
}
