/*
 * Keeps the registries of named transport and packet protocols, the live connections keyed by
 * remote URI, and the listen services keyed by local URI, all guarded by one fair reentrant lock.
 * obtainConnection makes outgoing connections. It opens a channel through the transport named by
 * the URI scheme, negotiates with ActiveConnectionHandshake and follows up to five redirects, then
 * reads the connection back from the map that storeConnection fills. Listen services share one
 * ConnectionHandshakeThread, which is started when first needed. Shutdown copies each map, closes
 * the entries outside the lock, and waits on the lock's condition until removeConnection and
 * removeConnectionService have emptied the maps.
 */
using Spring.Threading.Locks;
using System.Collections.Generic;
using armi4net.net;

namespace armi4net.Implementation
{
	internal class ConnectionStore : IConnectionFactoryResolver
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private ICore m_Core;
		private IConfig m_Config;
		private DispatcherPool m_DispatcherPool;
		private IResourceResolver m_ResourceResolver;
		private ConnectionHandshakeThread m_ConnectionHandshakeThread = null;

		/// <summary>
		/// The lock guards all four maps and the handshake thread field. Each removal signals the
		/// condition, and the shutdown paths await it until their map is empty.
		/// </summary>
		private ILock m_Lock;
		private ICondition m_Condition;

		private Dictionary<string, ITransportProtocol> m_mapName2TransportProtocol;
		private Dictionary<string, IPacketProtocol> m_mapName2PacketProtocol;
		/// <summary>
		/// Keys are the service's LocalURI and the connection's RemoteURI strings, so a lookup must
		/// use exactly the same string form.
		/// </summary>
		internal Dictionary<string, ConnectionService> m_mapURI2ConnectionService;
		internal Dictionary<string, IBaseConnection> m_mapURI2Connection;

		internal ConnectionStore(ICore core, IConfig config, DispatcherPool dispatcherPool, IResourceResolver resourceResolver)
		{
			m_Core = core;
			m_Config = config;
			m_DispatcherPool = dispatcherPool;
			m_ResourceResolver = resourceResolver;
			
			// The true argument makes the lock fair, so waiting threads acquire it in arrival
			// order.
			m_Lock = new ReentrantLock(true);
			m_Condition = m_Lock.NewCondition();

			m_mapName2TransportProtocol = new Dictionary<string, ITransportProtocol>();
			m_mapName2PacketProtocol = new Dictionary<string, IPacketProtocol>();
			m_mapURI2ConnectionService = new Dictionary<string, ConnectionService>();
			m_mapURI2Connection = new Dictionary<string, IBaseConnection>();
		}

		internal DispatcherPool DispatcherPool
		{
			get
			{
				return m_DispatcherPool;
			}
		}

		internal ICore Core
		{
			get
			{
				return m_Core;
			}
		}

		/// <summary>
		/// Names must be unique; registering a second protocol under the same name throws
		/// InvalidUseException and leaves the first in place.
		/// </summary>
		internal void registerPacketProtocol(IPacketProtocol packetProto)
		{
			m_Lock.Lock();
			try
			{
				if (m_mapName2PacketProtocol.ContainsKey(packetProto.Name))
				{
					throw new InvalidUseException("packet protocol '" + packetProto.Name + "' already registered");
				}

				m_mapName2PacketProtocol.Add(packetProto.Name, packetProto);
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// Transport names follow the same uniqueness rule; obtainConnection,
		/// createRedirectConnection and startListenService match them against the URI scheme.
		/// </summary>
		internal void registerTransportProtocol(ITransportProtocol transportProto)
		{
			m_Lock.Lock();
			try
			{
				if (m_mapName2TransportProtocol.ContainsKey(transportProto.Name))
				{
					throw new InvalidUseException("packet protocol '" + transportProto.Name + "' already registered");
				}

				m_mapName2TransportProtocol.Add(transportProto.Name, transportProto);
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		internal void shutdown()
		{
			shutdown(true);
		}

		/// <summary>
		/// Closes connections first, then stops listen services, and clears the protocol registries
		/// last. Each of the first two steps blocks until its map is empty, so this does not return
		/// while any connection or service is still registered.
		/// </summary>
		internal void shutdown(bool bFlushMessagesFirst)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("shutdown(" + (bFlushMessagesFirst ? "True" : "False") + ")");

			closeConnections(bFlushMessagesFirst);
			stopListenServices(bFlushMessagesFirst);

			m_Lock.Lock();
			try
			{
				m_mapName2TransportProtocol.Clear();
				m_mapName2PacketProtocol.Clear();
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// The handshake thread is stopped and dropped, so a later startListenService creates a new
		/// one. Services are copied under the lock and closed outside it. The final wait ends only
		/// once removeConnectionService, which needs the lock, has emptied the service map.
		/// </summary>
		internal void stopListenServices(bool bFlushMessagesFirst)
		{
			m_Lock.Lock();
			ConnectionService[] cspArray;
			try
			{
				if (m_ConnectionHandshakeThread != null)
				{
					m_ConnectionHandshakeThread.stopProcessing();
					m_ConnectionHandshakeThread = null;
				}

				cspArray = new ConnectionService[m_mapURI2ConnectionService.Values.Count];
				m_mapURI2ConnectionService.Values.CopyTo(cspArray, 0);
			}
			finally
			{
				m_Lock.Unlock();
			}

			foreach (ConnectionService csp in cspArray)
			{
				csp.close();
			}

			m_Lock.Lock();
			try
			{
				while (m_mapURI2ConnectionService.Count > 0)
				{
					m_Condition.AwaitUninterruptibly();
				}
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// Follows the same pattern for connections: copy them under the lock, call shutdown on
		/// each with 1000 as the timeout argument outside the lock, then wait until
		/// removeConnection has emptied m_mapURI2Connection. If a connection never removes itself,
		/// this call does not return.
		/// </summary>
		private void closeConnections(bool bFlushMessagesFirst)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("closeConnections(" + (bFlushMessagesFirst ? "True" : "False") + ")");

			m_Lock.Lock();
			IBaseConnection[] conArray;
			try
			{
				conArray = new IBaseConnection[m_mapURI2Connection.Values.Count];
				m_mapURI2Connection.Values.CopyTo(conArray, 0);
			}
			finally
			{
				m_Lock.Unlock();
			}

			if (logger.IsDebugEnabled)
				logger.Debug("shutting down " + conArray.Length + " connections");

			foreach(IBaseConnection con in conArray)
			{
				con.shutdown(bFlushMessagesFirst, 1000);
			}

			m_Lock.Lock();
			try
			{
				// AwaitUninterruptibly releases m_Lock while blocked and reacquires it before the
				// count is checked again, so removals on other threads can proceed during the
				// wait.
				while(m_mapURI2Connection.Count > 0) 
				{
					m_Condition.AwaitUninterruptibly();
				}
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// The URI scheme selects the registered transport; an unknown scheme throws before any
		/// service or handshake thread is created.
		/// </summary>
		internal ConnectionService startListenService(string strBindURI, string strBindOptions)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("startListenService('" + strBindURI + "', '" + strBindOptions + "')");

			ITransportProtocol tspOpen;
			URI bindURI = new URI(strBindURI);

			tspOpen = getTransportProtocol(bindURI.Scheme);
			if (tspOpen == null)
			{
				throw new InvalidUseException("transport protocol '" + bindURI.Scheme + "' not found");
			}

			// The new service gets the shared handshake thread, which is started here if this is
			// the first service since construction or since stopListenServices. The service is
			// passed to startChannelServer, and only afterwards is it stored under its LocalURI.
			ConnectionService csp = new ConnectionService(this, getConnectionHandshakeThread());
			csp.setChannelServer(tspOpen.startChannelServer(strBindURI, csp, strBindOptions));
			storeConnectionService(csp);
			return csp;
		}

		private ConnectionHandshakeThread getConnectionHandshakeThread()
		{
			if (logger.IsDebugEnabled)
				logger.Debug("getConnectionHandshakeThread()");

			m_Lock.Lock();
			try
			{
				if (m_ConnectionHandshakeThread == null)
				{
					ConnectionHandshakeThread localConnectionHandshakerThread = new ConnectionHandshakeThread(this);
					localConnectionHandshakerThread.startProcessing();
					m_ConnectionHandshakeThread = localConnectionHandshakerThread;
				}
			}
			finally
			{
				m_Lock.Unlock();
			}

			return m_ConnectionHandshakeThread;
		}

		/// <summary>
		/// A second service with the same LocalURI throws InternalException instead of replacing
		/// the first.
		/// </summary>
		private void storeConnectionService(ConnectionService newService)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("storeConnectionService('" + newService.LocalURI + "')");

			m_Lock.Lock();
			try
			{
				if (m_mapURI2ConnectionService.ContainsKey(newService.LocalURI))
				{
					throw new InternalException("uri '" + newService.LocalURI + "' already exists in map");
				}
				else
				{
					m_mapURI2ConnectionService.Add(newService.LocalURI, newService);
				}
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		private ITransportProtocol getTransportProtocol(string p)
		{
			ITransportProtocol tsp = null;

			m_Lock.Lock();
			try
			{
				m_mapName2TransportProtocol.TryGetValue(p, out tsp);
			}
			finally
			{
				m_Lock.Unlock();
			}

			return tsp;
		}

		// IConnectionFactoryResolver Implementation

		public ResourceResult resolveConnectionFactory(IChannel remoteChannel, string szResource, List<string> vectorEncoding, out IConnectionFactory connectionFactory)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("resolveConnectionFactory");

			ResolveResultImpl resolveResult = new ResolveResultImpl(this);
			connectionFactory = null;

			try
			{
				// nCode is set to 0 before the resolver runs, so the catch can tell whether the
				// resolver had already set a result. If it had, that code is kept. If the code is
				// still 0, it becomes ECRResolveRejectDefault with the exception's message.
				// Resolver exceptions are turned into the returned result, and connectionFactory
				// then stays null.
				resolveResult.m_ResourceResult.nCode = 0;
				m_ResourceResolver.onResolve(m_Core, remoteChannel, szResource, vectorEncoding, resolveResult);
				connectionFactory = resolveResult.m_ConnectionFactory;
			}
			catch (System.Exception exc)
			{
				if (resolveResult.m_ResourceResult.nCode == 0)
				{
					resolveResult.m_ResourceResult.nCode = (int)ResolveCode.ECRResolveRejectDefault;
					resolveResult.m_ResourceResult.strData = exc.Message;
				}
			}

			return resolveResult.m_ResourceResult;
		}

		public void resolveForwardingConnectionFactory(IChannel requestChannel, string strResource, 
			IChannel provideChannel, out IConnectionFactory requestFactory, 
			out IConnectionFactory provideFactory)
		{
			throw new System.NotImplementedException("resolveForwardingConnectionFactory");
		}

		/// <summary>
		/// Signals the condition so that stopListenServices, which is waiting for the service map
		/// to empty, rechecks the count. Dictionary.Remove ignores a URI that is not present.
		/// </summary>
		internal void removeConnectionService(ConnectionService service)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("removeConnectionService('" + service.LocalURI + "')");

			m_Lock.Lock();
			try
			{
				m_mapURI2ConnectionService.Remove(service.LocalURI);
				m_Condition.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		internal Connection obtainConnection(string strConnectURI, string strConnectOptions)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("obtainConnection('" + strConnectURI + "', '" + strConnectOptions + "')");

			// Each loop pass reuses a connection, accepts a new one, follows a redirect or throws.
			// The counter rises once per redirect and the loop ends when it reaches 5. So at most
			// five handshakes are made: the first four redirects are followed, and a fifth ends
			// the loop and throws InternalException below.
			int MAX_REDIRECTIONS = 5;

			int iNumRedirections = 0;

			IChannel localChannel;

			// The sorted list of registered packet protocol names is taken once and offered in
			// every handshake of this call.
			List<string> lstPacketProtocols = getPacketProtocols();

			URI uri = null;
			try
			{
				uri = new URI(strConnectURI);
			}
			catch (System.Exception e)
			{
				throw new InvalidUseException("malformed URI", e);
			}

			do
			{
				// The host is resolved to an IP address before the lookup, so the key compared
				// with m_mapURI2Connection is the IP form of the URI. If a connection already
				// exists under that key, it is returned without a new handshake.
				uri = Tools.resolveToIp(uri);

				if (getConnection(uri.ToString()) != null)
				{
					break;
				}

				if (logger.IsInfoEnabled)
					logger.Info("initiating connection to '" + uri + "'");


				ActiveConnectionHandshake connectionHandshake = new ActiveConnectionHandshake(m_Config);

				ITransportProtocol tsp = getTransportProtocol(uri.Scheme);
				if (tsp == null)
				{
					throw new InvalidUseException("transport protocol '" + uri.Scheme + "' not found");
				}

				// The channel is opened on scheme and authority only; the path and query are sent
				// separately as the resource during negotiation.
				string szURI = uri.Scheme + "://" + uri.Authority;

				localChannel = tsp.openChannel(szURI, connectionHandshake, strConnectOptions);

				StandardConnectionFactory connectionFactory =
					new StandardConnectionFactory(this);

				string localPath = uri.PathAndQuery;
				if (localPath.Equals("/"))
				{
					localPath = "";
				}

				// negotiateConnection receives a StandardConnectionFactory built on this store. On
				// acceptance the channel stays open. The connection must be stored under
				// uri.ToString() by the time the loop ends, because it is read back from the map
				// there.
				ResourceResult rr = connectionHandshake.negotiateConnection(localChannel, connectionFactory, 
					localPath, lstPacketProtocols);

				if (rr.nCode == (int)ResolveCode.ECRResolveAccept)
				{
					break;
				}

				// Redirection from remote ResourceResolver
				if (rr.nCode == (int)ResolveCode.ECRResolveRedirect)
				{
					try
					{
						uri = new URI(rr.strData); // RedirectData
					}
					catch (System.Exception e)
					{
						throw new InvalidUseException("malformed URI", e);
					}

					if (logger.IsInfoEnabled)
						logger.Info("redirecting to '" + uri + "'");

					// The redirect target replaces uri and this channel is closed; the next pass
					// resolves the new host to an IP again.
					iNumRedirections++;
					localChannel.close();
				}
				else
				{
					localChannel.close();
					string szMsg = "unable to open connection to '" + uri.ToString() + "' : " + rr.strData; // ReasonData

					if (logger.IsWarnEnabled)
						logger.Warn(szMsg);

					// Any result other than accept or redirect closes the channel and ends the
					// call with TimeOutException, which carries the remote reason data.
					throw new TimeOutException(szMsg);
				}
			} while(iNumRedirections < MAX_REDIRECTIONS);

			if (iNumRedirections >= MAX_REDIRECTIONS)
			{
				if (logger.IsWarnEnabled)
					logger.Warn("maximum number of redirections exceeded");

				throw new InternalException("maximum number of redirections exceeded");
			}

			// After a break, uri is the last resolved URI, so this lookup finds either the reused
			// connection or the newly stored one. The cast relies on active handshakes storing
			// Connection objects.
			IBaseConnection ibase = getConnection(uri.ToString());
			if (ibase == null)
			{
				throw new InternalException("unexpected null connection retrieved");
			}

			return (Connection) ibase; // Will be a Connection for active handshake
		}

		private IBaseConnection getConnection(string remoteURI)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("getConnection('" + remoteURI + "')");

			IBaseConnection conPtr = null;

			m_Lock.Lock();
			try
			{
				m_mapURI2Connection.TryGetValue(remoteURI, out conPtr);
			}
			finally
			{
				m_Lock.Unlock();
			}

			return conPtr;
		}

		/// <summary>
		/// Names are copied under the lock and sorted outside it, so each call returns a new list.
		/// </summary>
		private List<string> getPacketProtocols()
		{
			List<string> vectorEncoding = new List<string>();

			m_Lock.Lock();
			try
			{
				foreach (string strEncoding in m_mapName2PacketProtocol.Keys)
				{
					vectorEncoding.Add(strEncoding);
				}
			}
			finally
			{
				m_Lock.Unlock();
			}

			// Fixed the Order of the collection
			// Without this 'factory=BinaryCRC32' failed for the XmlPacketStream
			vectorEncoding.Sort();

			return vectorEncoding;
		}

		internal IPacketProtocol getPacketProtocol(string strPacketProtocol)
		{
			IPacketProtocol ppPtr = null;
			m_Lock.Lock();
			try
			{
				m_mapName2PacketProtocol.TryGetValue(strPacketProtocol, out ppPtr);

				return ppPtr;
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		internal void storeConnection(IBaseConnection connection)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("storeConnection('" + connection.RemoteURI + "')");

			m_Lock.Lock();
			try
			{
				string szURI = connection.RemoteURI;

				if (m_mapURI2Connection.ContainsKey(szURI))
				{
					throw new InternalException("uri '" + szURI + "' already exists in connection map");
				}
				m_mapURI2Connection.Add(szURI, connection);
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// Walks the given list in order and returns the first name registered here, so the
		/// caller's order sets the preference. An empty list or no match returns null. Each lookup
		/// takes the lock separately.
		/// </summary>
		internal IPacketProtocol getBestPacketProtocol(List<string> vectorEncoding)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("getBestPacketProtocol()");

			foreach (string packetProtocol in vectorEncoding)
			{
				IPacketProtocol ppPtr = getPacketProtocol(packetProtocol);
				if (ppPtr != null)
				{
					return ppPtr;
				}
			}
			return null;
		}

		/// <summary>
		/// Follows the same loop as obtainConnection, but opens a second channel for a request
		/// arriving on requestChannel and negotiates with a ForwardConnectionFactory bound to that
		/// channel. It offers the caller's encodings instead of the local protocol list and never
		/// reuses an existing connection. On acceptance it sets connectionFactory to a
		/// ProxyConnectionFactory around the forward connection and returns the accept data. Other
		/// results close the channel and throw InternalException, with the same five-redirect
		/// limit.
		/// </summary>
		internal string createRedirectConnection(IChannel requestChannel, List<string> vectorEncoding, string strConnectURI, string strConnectOptions, ref IConnectionFactory connectionFactory)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("obtainConnection('" + strConnectURI + "', '" + strConnectOptions + "')");

			int MAX_REDIRECTIONS = 5;

			int iNumRedirections = 0;

			IChannel provideChannel;

			URI uri = null;
			try
			{
				uri = new URI(strConnectURI);
			}
			catch (System.Exception e)
			{
				throw new InvalidUseException("malformed URI", e);
			}

			do
			{
				if (logger.IsInfoEnabled)
					logger.Info("initiating connection to '" + uri + "'");

				ActiveConnectionHandshake connectionHandshake = 
					new ActiveConnectionHandshake(m_Config);

				// Here the transport is looked up before the host is resolved to an IP, and an
				// unknown scheme throws InternalException rather than InvalidUseException.
				ITransportProtocol tsp = getTransportProtocol(uri.Scheme);
				if (tsp == null)
				{
					throw new InternalException("transport protocol '" + uri.Scheme + "' not found");
				}

				uri = Tools.resolveToIp(uri);

				string szURI = uri.Scheme + "://" + uri.Authority;

				provideChannel = tsp.openChannel(szURI, connectionHandshake, strConnectOptions);

				ForwardConnectionFactory forwardFactory =
					new ForwardConnectionFactory(this, requestChannel);

				string localPath = uri.PathAndQuery;
				if (localPath.Equals("/"))
				{
					localPath = "";
				}

				ResourceResult rr = connectionHandshake.negotiateConnection(provideChannel, 
					forwardFactory, localPath, vectorEncoding);

				if (rr.nCode == (int)ResolveCode.ECRResolveAccept)
				{
					connectionFactory = new ProxyConnectionFactory(
						forwardFactory.m_ForwardConnection);

					return rr.strData; //ResolveResultAccept.Data.
				}

				// Redirection from remote ResourceResolver
				if (rr.nCode == (int)ResolveCode.ECRResolveRedirect)
				{
					try
					{
						uri = new URI(rr.strData); // RedirectData
					}
					catch (System.Exception e)
					{
						throw new InvalidUseException("malformed URI", e);
					}

					if (logger.IsInfoEnabled)
						logger.Info("redirecting to '" + uri + "'");

					iNumRedirections++;
					provideChannel.close();
				}
				else
				{
					provideChannel.close();

					string szMsg = "unable to open connection to '" + uri + "' : " + rr.strData; // ReasonData

					if (logger.IsWarnEnabled)
						logger.Warn(szMsg);

					throw new InternalException(szMsg);
				}
			} while(iNumRedirections < MAX_REDIRECTIONS);

			if (logger.IsWarnEnabled)
				logger.Warn("maximum number of redirections exceeded");

			throw new InternalException("maximum number of redirections exceeded");
		}

		/// <summary>
		/// A missing URI is only logged as an error. Remove and Signal still run, so a waiting
		/// closeConnections rechecks the count either way.
		/// </summary>
		internal void removeConnection(IBaseConnection connection)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("removeConnection");

			m_Lock.Lock();
			try
			{
				string szConnectionURI = connection.RemoteURI;

				if (!m_mapURI2Connection.ContainsKey(szConnectionURI))
				{
					if (logger.IsErrorEnabled)
						logger.Error("Connection with uri '" + szConnectionURI + "' was not found in map");	
				}
				m_mapURI2Connection.Remove(szConnectionURI);
				m_Condition.Signal();
			}
			finally
			{
				m_Lock.Unlock();
			}
		}

		/// <summary>
		/// Matches the exact string against the LocalURI keys used by storeConnectionService; an
		/// unknown key returns null.
		/// </summary>
		internal IConnectionService getListenService(string strBindURI)
		{
			if (logger.IsDebugEnabled)
				logger.Debug("getListenService");

			ConnectionService csPtr = null;
			m_Lock.Lock();
			try
			{
				m_mapURI2ConnectionService.TryGetValue(strBindURI, out csPtr);
			}
			finally
			{
				m_Lock.Unlock();
			}
			return csPtr;
		}
	}
}
