/*
 * Wraps a remote session object, caches every opened data item, procedure and element space by
 * name, and coordinates the asynchronous flushing of buffered writes to the remote side. Opening
 * goes through the caches first and otherwise asks the remote session for the item and its actual
 * kind, then builds and caches a matching local object. Writes reserve space through
 * reserveBuffer, which triggers flibAll when limits are reached. updateData runs flushAll, which
 * sends labels, set inserts, stream/matrix buffers and set deletes in that order, waiting between
 * phases, and then fetches the change list. Outstanding flushes are counted in m_FlushCount under
 * the error handler's lock and condition. Replies only count when their request number equals
 * FlushRequest, which every new round and every timeout increments.
 */
using rapi4net.RAPI;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using armi4net;
using log4net;
using System;

namespace Bravoza.core
{	
	
	
	internal sealed class Session : ISession
	{
		/// <summary>
		/// Thrown by the wait routines after the error has been stored in an error handler; callers
		/// catch it and call handleFlushErrors, which turns the stored messages into an
		/// InternalException or lets the session handler deal with them.
		/// </summary>
		internal class FlushException : System.ApplicationException
		{
			
			public FlushException():base()
			{ }
		}
		#region Inner Classes

		/// <summary>
		/// Completion handler for the heartbeat request sent by isRemoteAlive; it enters and leaves
		/// the out-argument scope without reading anything, so a completed request only shows that
		/// the remote side answered.
		/// </summary>
		private class heartbeat_Result : BaseCompletionHandler
		{
			
			public override void complete( IPacketExtractor pe )
			{

						pe.enterScope( SessionIds.Method.heartbeat.OutArg.Names );
						pe.leaveScope();
			}
		} // END CLASS STUB RESULT HANDLER heartbeat_result
		
		/// <summary>
		/// Passed by ref to getData: the caller sends a requested kind (rtAnyData, rtAnySet,
		/// rtScalar or rtMultiDimensional) and the remote writes back the concrete kind. createData
		/// builds objects only for the set, int/double/element/string scalar and
		/// int/double/element/string multi-dimensional kinds; every other value, including the Bool
		/// kinds, reaches its default error branch.
		/// </summary>
		internal enum RemoteDataType
		{
			rtUnimplementedType = 0 ,
			rtAnyData = 1 ,
			rtAnySet = 8 ,
			rtRootSet = 9 ,
			rtSubSet = 10 ,
			rtIntSet = 11 ,
			rtScalar = 16 ,
			rtScalarBool = 17 ,
			rtScalarInt = 18 ,
			rtScalarDouble = 19 ,
			rtScalarElement = 20 ,
			rtScalarString = 21 ,
			rtMultiDimensional = 32 ,
			rtMDBool = 33 ,
			rtMDInt = 34 ,
			rtMDDouble = 35 ,
			rtMDElement = 36 ,
			rtMDString = 37 ,
		}
		
		/// <summary>
		/// Value stored in m_RetrievedData for each open item, pairing the local data object with a
		/// changed flag.
		/// </summary>
		internal class DataStatus
		{
			
			
			internal DataStatus( BaseData data )
			{
				m_data = data;
			}
			
			
			internal BaseData m_data;
			
			
			/// <summary>
			/// Set by setScalarDirty and by onDataChange (there only when the user is using the
			/// data); updateData reports it and resets it to false.
			/// </summary>
			internal bool m_changed;
		}
		
		#endregion

		/// <summary>
		/// Two loggers: logger for normal output and tracer, named "trace." plus the full type
		/// name, so debug tracing can be enabled separately.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);

		internal const int sizeOfString = 30;

		/// <summary>
		/// Remote session proxy; the first constructor receives it directly, the second gets it
		/// from activate(); close and throwAwaySession set it to null.
		/// </summary>
		private rapi4net.RAPI.ISession m_Wrapped;
		/// <summary>
		/// Setting a null callback stores DefaultCallBack instead, so this field does not hold
		/// null.
		/// </summary>
		private ICallBack m_StoredUserCallBack;
		internal Config m_Config;
		/// <summary>
		/// Milliseconds: the configured timeout in seconds times 1000, e.g. 30 gives 30000; it sets
		/// the default deadline of every wait.
		/// </summary>
		internal int Timeout { get; set; }
		/// <summary>
		/// Bytes reserved since the last flush: reserveBuffer adds, returnBufferSize subtracts, and
		/// completed flush rounds and clearBuffers reset it to 0; flushAll treats 0 as nothing
		/// buffered.
		/// </summary>
		internal int BufferSize { get; set; }
		/// <summary>
		/// Set by signalDelete; makes the flush routines add the set-delete phase, after which they
		/// clear it.
		/// </summary>
		internal bool HasSetDeletes { get; private set; }
		/// <summary>
		/// Generation number of the current flush round; callbacks compare their request number
		/// with it and ignore stale ones, so incrementing it on a timeout discards late replies.
		/// </summary>
		internal int FlushRequest { get; set; }
		internal armi4net.ICore Core { get; private set; }
		/// <summary>
		/// Stores of open user objects; close and closeAllData call dtor on each entry and clear
		/// them, and the register/close methods below add and remove single entries.
		/// </summary>
		private System.Collections.Generic.HashSet<Tuple> m_TupleStore = new System.Collections.Generic.HashSet<Tuple>();
		private System.Collections.Generic.HashSet<Filter> m_FilterStore = new System.Collections.Generic.HashSet<Filter>();
		internal System.Collections.Generic.HashSet<Element> m_ElementStore = new System.Collections.Generic.HashSet<Element>();
		/// <summary>
		/// Multi-dimensional items holding unsent buffers, added by registerBuffering; flushes send
		/// them and updateData and clearBuffers drop their buffers and empty the set.
		/// </summary>
		internal System.Collections.Generic.HashSet<MultiDimAdmin> m_BufferStore = new System.Collections.Generic.HashSet<MultiDimAdmin>();

		/// <summary>
		/// Keyed case-sensitively, unlike the data caches; after construction and after
		/// closeAllData it holds the "Integers" space.
		/// </summary>
		internal System.Collections.Generic.Dictionary<string, ElementSpace> m_ElementSpaces = new System.Collections.Generic.Dictionary<string, ElementSpace>();
		/// <summary>
		/// Case-insensitive cache of every open data item, preloaded with the "Integers" root set.
		/// </summary>
		internal System.Collections.Generic.Dictionary<string, DataStatus> m_RetrievedData = new System.Collections.Generic.Dictionary<string, DataStatus>(StringComparer.CurrentCultureIgnoreCase);
		private System.Collections.Generic.Dictionary<string, Procedure> m_RetrievedProcedures = new System.Collections.Generic.Dictionary<string, Procedure>(StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// True when data was changed without necessarily reserving buffer space; it makes flushAll
		/// wait and refresh even when BufferSize is 0, and onDataChange clears it.
		/// </summary>
		private bool m_DirtyData = false;
		internal const int s_InitialtemporaryElementNr = 0;
		/// <summary>
		/// Lowest temporary element number handed out; temporaryElementNr moves it down (-1, -2,
		/// ...), renumbered callbacks move it back up, and 0 means no labels are waiting for real
		/// numbers.
		/// </summary>
		private int m_LasttemporaryElementNr = s_InitialtemporaryElementNr;
		/// <summary>
		/// Maps a temporary number t to its real number at index -t; it exists only during
		/// realizeLabels and getRenumberArray returns it to callbacks of the current round.
		/// </summary>
		private int[] m_TemporaryToNewElNrs = null;
		private string m_ProjectName = "";
		/// <summary>
		/// Flushes sent but not yet acknowledged in the current round; guarded by the error
		/// handler's lock, capped at MaxFlush by increaseActiveFlushCount and waited down to 0 by
		/// internalWaitForFlushes.
		/// </summary>
		private int m_FlushCount = 0;
		private rapi4net.RAPI.IServer m_Server = null;
		private armi4net.IChildProcess m_ChildProcess;
		/// <summary>
		/// Makes close run its teardown once; later calls return immediately.
		/// </summary>
		private bool m_closeCalled = false;
		/// <summary>
		/// Per-data error handlers that got a failing status in flushOK; their presence makes the
		/// wait routines throw, and handleFlushErrors or errorHandled removes them.
		/// </summary>
		private System.Collections.Generic.HashSet<ErrorHandler> m_DataErrorList = new System.Collections.Generic.HashSet<ErrorHandler>();
		private SessionCallBack m_CallBack;
		internal ErrorHandler m_ErrorHandler;

		/// <summary>
		/// Works on a ready-made wrapped session, so there is no server and no child process. Both
		/// constructors use a clone of the given config, seed the "Integers" element space and root
		/// set, and activate the session callback with the core.
		/// </summary>
		internal Session(IConfig sessionOptions, armi4net.ICore core, rapi4net.RAPI.ISession mockses)

		{
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("ctor()");
			}

			m_StoredUserCallBack = new DefaultCallBack();
			Core = core;

			m_Wrapped = mockses; // mock for testing
			m_Config = (Config)sessionOptions.clone();
			Timeout = m_Config.Timeout * 1000;
			m_ErrorHandler = new ErrorHandler(this, "Session");
			IntegerElementSpace ies = new IntegerElementSpace(this);
			m_ElementSpaces.Add("Integers", ies);
			m_RetrievedData.Add("Integers", new DataStatus(new IntegerRootSet(this, ies)));
			m_CallBack = new SessionCallBack(this);
			Core.activate(m_CallBack);
		} // END CTOR Session


		/// <summary>
		/// Leaves m_Wrapped null until activate() creates the remote session through m_Server; the
		/// child process is closed by close.
		/// </summary>
		internal Session(armi4net.ICore core, rapi4net.RAPI.IServer server, IConfig sessionConfig, armi4net.IChildProcess childProcess)

		{
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("ctor()");
			}
			Core = core;
			m_Server = server;
			m_Config = (Config)sessionConfig.clone();
			m_ChildProcess = childProcess;
			Timeout = m_Config.Timeout * 1000;
			m_StoredUserCallBack = new DefaultCallBack();
			m_ErrorHandler = new ErrorHandler(this, "Session");
			IntegerElementSpace ies = new IntegerElementSpace(this);
			m_ElementSpaces.Add("Integers", ies);
			m_RetrievedData.Add("Integers", new DataStatus(new IntegerRootSet(this, ies)));
			m_CallBack = new SessionCallBack(this);
			Core.activate(m_CallBack);
		} // END CTOR Session




		/// <summary>
		/// Destroys user objects, flushes pending writes without refreshing, and destroys all data
		/// and element spaces, then re-creates the "Integers" entries so the session remains usable
		/// before telling the remote side to close its data. Open procedures are kept.
		/// </summary>
		public void closeAllData()
		{
			logger.Info("closeAllData");
			try
			{
				foreach (Tuple tuple in m_TupleStore)
				{
					tuple.dtor();
				}
				m_TupleStore.Clear();

				foreach (Filter filter in m_FilterStore)
				{
					filter.dtor();
				}
				m_FilterStore.Clear();

				foreach (Element element in m_ElementStore)
				{
					element.dtor();
				}
				m_ElementStore.Clear();

				// Runs while the buffer store and element spaces still exist, since the flush
				// walks them; -1 means each wait uses the default Timeout deadline.
				flushAll(false, -1);

				m_BufferStore.Clear();

				foreach (DataStatus data in m_RetrievedData.Values)
				{
					data.m_data.dtor();
				}
				m_RetrievedData.Clear();

				foreach (ElementSpace elSpace in m_ElementSpaces.Values)
				{
					elSpace.dtor();
				}
				m_ElementSpaces.Clear();




				// Restores the same "Integers" space and root set that the constructors create.
				IntegerElementSpace ies = new IntegerElementSpace(this);
				m_ElementSpaces.Add("Integers", ies);
				m_RetrievedData.Add("Integers", new DataStatus(new IntegerRootSet(this, ies)));
					m_ErrorHandler.safeCall(delegate(ref Status status)
											{
												if (logger.IsInfoEnabled)
												{
													logger.Info("wrapped.close()");
												}
												m_Wrapped.closeAllData(ref status);
											}, "closeAllData");
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
		}

		/// <summary>
		/// Tears down in order: user objects, a final flush, procedures, element spaces, data,
		/// remote session, child process, callback and core. Each failing phase only adds its
		/// messages to e, so later phases still run, and all collected messages are reported
		/// together at the end.
		/// </summary>
		public void close()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("close");
			}

			if (m_closeCalled)
			{
				return;
			}

			// First, close all remaining "open" objects.
			InternalException e = new InternalException();
			try
			{
				// Set before any teardown, so a repeated call returns at once even when this one
				// throws.
				m_closeCalled = true;
				foreach (Tuple tuple in m_TupleStore)
				{
					tuple.dtor();
				}
				m_TupleStore.Clear();

				foreach (Filter filter in m_FilterStore)
				{
					filter.dtor();
				}
				m_FilterStore.Clear();

				foreach (Element elem in m_ElementStore)
				{
					elem.dtor();
				}
				m_ElementStore.Clear();

				try
				{
					// null gives each wait the default Timeout deadline; handleFlushErrors
					// converts collected flush errors into an InternalException that the outer
					// catch merges into e.
					flushAllStore(null);
				}
				catch (Session.FlushException)
				{
					handleFlushErrors();
				}
			}
			catch (InternalException ie)
			{
				e.m_Messages.AddRange(ie.m_Messages);
			}
			// These steps sit outside the first try so they run even when the final flush failed.
			m_TupleStore = null;
			m_ElementStore = null;
			m_BufferStore.Clear();
			m_BufferStore = null;

			foreach (Procedure procedure in m_RetrievedProcedures.Values)
			{
				procedure.dtor();
			}
			m_RetrievedProcedures.Clear();
			m_RetrievedProcedures = null;

			foreach (ElementSpace elem in m_ElementSpaces.Values)
			{
				elem.dtor();
			}
			m_ElementSpaces.Clear();
			m_ElementSpaces = null;

			try
			{
				foreach(DataStatus data in m_RetrievedData.Values)
				{
					data.m_data.dtor();
				}
				m_RetrievedData.Clear();
				m_RetrievedData = null;
			}
			catch (InternalException ie)
			{
				e.m_Messages.AddRange(ie.m_Messages);
			}


			// now close in the backgroud
			if (m_Wrapped != null)
			{
				try
				{
					m_ErrorHandler.safeCall(delegate(ref Status status)
											{
												if (logger.IsInfoEnabled)
												{
													logger.Info("wrapped.close()");
												}
												m_Wrapped.close(ref status);
											}, "close");
					m_Wrapped = null;
				}
				catch (InternalException ie)
				{
					e.m_Messages.AddRange(ie.m_Messages);
				}
			}

			if (m_ChildProcess != null)
			{
				try
				{
					m_ErrorHandler.safeCall(delegate(ref Status status)
											{
												m_ChildProcess.close();
											}, "close");
					m_ChildProcess = null;
				}
				catch (InternalException ie)
				{
					e.m_Messages.AddRange(ie.m_Messages);
				}
			}

			// The session callback is deactivated before the core it was activated with is shut
			// down.
			m_CallBack.deactivate();
			m_CallBack = null;
			
			Core.shutdown();
			Core = null;
			
			if (e.m_Messages.Count > 0)
			{	
				m_ErrorHandler.handleException(e);
			}
		} // END close

		/// <summary>
		/// Called once a per-data handler's errors have been dealt with, so handleFlushErrors does
		/// not report them again.
		/// </summary>
		internal void errorHandled(ErrorHandler error)
		{
			m_DataErrorList.Remove(error);
		}


		/// <summary>
		/// Remembers the name for ToString and passes the command line and maximum transmit size
		/// from the config to the remote openProject.
		/// </summary>
		internal void openProject(string projectName)
		{

			if (logger.IsInfoEnabled)
			{
				logger.InfoFormat("openProject({0})", projectName);
			}

			try
			{
				if ((projectName == null) || (projectName == ""))
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "No projectname provided!");
				}
				m_ProjectName = projectName;
				SessionOptions options = new SessionOptions();
				options.BravozaCommandline = m_Config.BravozaCommandLine;
				options.MaxTransmitSize = m_Config.MaxTransmitSize;
				m_ErrorHandler.safeCall(delegate(ref Status status)
				{
					m_Wrapped.openProject(projectName, options, ref status);
				}, "open project");
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
		}


		public void setCallBack(ICallBack cb)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("setCallBack");
			}
			if (cb == null)
			{
				m_StoredUserCallBack = new DefaultCallBack();
			}
			else
			{
				m_StoredUserCallBack = cb;
			}
		}


		/// <summary>
		/// setUserUsing marks the item as used by the caller, which later decides whether
		/// onDataChange flags it as changed; on an InternalException the handler is called and null
		/// is returned.
		/// </summary>
		public IData openData(string szName)
		{
			try
			{
				BaseData data = internalGetData(szName);
				data.setUserUsing();
				return data;
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
				return null;
			}
		}

		/// <summary>
		/// A cached item is returned as is, and a cached set also gets its reference count raised.
		/// Otherwise getData is asked for rtAnyData and writes back the actual kind, and createData
		/// builds and caches the object. Because szName is passed by ref, the item is cached under
		/// whatever name the remote call leaves in it.
		/// </summary>
		private BaseData internalGetData(string szName)
		{
			DataStatus data;
			if (m_RetrievedData.TryGetValue(szName, out data))
			{
				BaseData basedata = data.m_data;
				if (tracer.IsDebugEnabled)
				{
					tracer.DebugFormat("get already open data({0})", szName);
				}
				if (basedata is BaseSet)
				{
					((BaseSet)basedata).increaseRefCnt();
				}
				return basedata;
			}
			else
			{
				rapi4net.RAPI.IData datawrapped = null;
				int type = (int)RemoteDataType.rtAnyData;
				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat(" wrapped.getData({0})", szName);
				}
				m_ErrorHandler.safeCall(delegate(ref Status status)
				{
					datawrapped = m_Wrapped.getData(ref szName, ref type, ref status);
				}, "getData");

				return createData(datawrapped, (RemoteDataType)type, szName);
			}
		}

		/// <summary>
		/// Set-only counterpart of openData; internalGetSet reports a cached item of another kind
		/// as invalid use.
		/// </summary>
		public ISetData openSet(string szName)
		{
			try
			{
				BaseSet data = internalGetSet(szName);
				data.setUserUsing();
				return data;
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
				return null;
			}
		}


		/// <summary>
		/// A cached item must already be a scalar. Otherwise the remote is asked for rtScalar, and
		/// a returned object of another kind is closed with internalClose before the error is
		/// raised.
		/// </summary>
		public IScalarData openScalar(string szName)
		{
			try
			{
				DataStatus alreadyOpen;
				if (m_RetrievedData.TryGetValue(szName, out alreadyOpen))
				{
					if (alreadyOpen.m_data is BaseScalar)
					{
						if (tracer.IsDebugEnabled)
						{
							tracer.DebugFormat("get already open scalar {0}", szName);
						}
						BaseScalar retrieveddata = (BaseScalar)alreadyOpen.m_data;
						retrieveddata.setUserUsing();
						return retrieveddata;
					}
					else
					{
						m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Symbol (already retrieved) is not of requested type.");
					}
				}
				rapi4net.RAPI.IData datawrapped = null;
				int type = (int)RemoteDataType.rtScalar;
				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat(" wrapped.getData({0})", szName);
				}
				m_ErrorHandler.safeCall(delegate(ref Status status)
				{
					datawrapped = m_Wrapped.getData(ref szName, ref type, ref status);
				}, "get data");

				BaseData data = createData(datawrapped, (RemoteDataType)type, szName);
				if (data is BaseScalar)
				{
					data.setUserUsing();
					return (BaseScalar)data;
				}
				else
				{
					data.internalClose();
					m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Received data is not a scalar.");
				}
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
			return null;
		}

		/// <summary>
		/// Maps the returned kind to a local class, calls init and caches the result. The indexer
		/// replaces any existing entry of the same name instead of throwing.
		/// </summary>
		internal BaseData createData(rapi4net.RAPI.IData rapidata, RemoteDataType type, string szName)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("createData");
			}

			BaseData ret;
			switch (type)
			{
				case RemoteDataType.rtSubSet:
					ret = new LabelSubSet(rapidata, this, szName);
					break;
				case RemoteDataType.rtIntSet:
					ret = new IntegerSubSet(rapidata, this, szName);
					break;
				case RemoteDataType.rtRootSet:
					ret = new LabelRootSet(rapidata, this, szName);
					break;
				case RemoteDataType.rtScalarDouble:
					ret = new DoubleScalar(rapidata, this, szName);
					break;
				case RemoteDataType.rtScalarInt:
					ret = new IntScalar(rapidata, this, szName);
					break;
				// An element scalar needs its range set: the range name comes from the remote
				// data, the set is opened (or its count raised) through internalGetSet, and its
				// element space decides between the integer and string element scalar.
				case RemoteDataType.rtScalarElement:
					{
						string rangeName = null;
						if (logger.IsDebugEnabled)
						{
							logger.DebugFormat("{0}: getRange()", szName);
						}
						m_ErrorHandler.safeCall(delegate(ref Status status)
								{
									rangeName = rapidata.getRange(ref status);
								}, "initiating the data");

						BaseSet range = internalGetSet(rangeName);
						if (range.getElementSpace().isInteger())
						{
							ret = new IntElementScalar(rapidata, this, szName, range);
						}
						else
						{
							ret = new StringElementScalar(rapidata, this, szName, range);
						}
					}
					break;
				case RemoteDataType.rtScalarString:
					ret = new StringScalar(rapidata, this, szName);
					break;
				case RemoteDataType.rtMDDouble:
					ret = new MultiDimAdmin(rapidata, this, szName, ValueType.vtDouble);
					break;
				case RemoteDataType.rtMDInt:
					ret = new MultiDimAdmin(rapidata, this, szName, ValueType.vtInteger);
					break;
				case RemoteDataType.rtMDElement:
					ret = new MultiDimAdmin(rapidata, this, szName, ValueType.vtElement);
					break;
				case RemoteDataType.rtMDString:
					ret = new MultiDimAdmin(rapidata, this, szName, ValueType.vtString);
					break;
				// Unhandled kinds, e.g. rtScalarBool or rtAnyData echoed back, end here with no
				// object created.
				default:
					m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Unexpected identifier type: " + type.ToString() + " for identifier " + szName + ".");
					return null;
			}

			ret.init();
			m_RetrievedData[szName] = new DataStatus(ret); 
			return ret;
		}

		/// <summary>
		/// Same scheme as openScalar for rtMultiDimensional; a cached item of another kind reports
		/// invalid use and returns null.
		/// </summary>
		public IMultiDimData openMultiDim(string szName)
		{
			try
			{
				DataStatus alreadyOpen;
				if (m_RetrievedData.TryGetValue(szName, out alreadyOpen))
				{
					if (alreadyOpen.m_data is MultiDimAdmin)
					{
						if (tracer.IsDebugEnabled)
						{
							tracer.DebugFormat("get already open multidimensional data {0}", szName);
						}
						MultiDimAdmin retrieveddata = (MultiDimAdmin)alreadyOpen.m_data;
						retrieveddata.setUserUsing();
						return retrieveddata;
					}
					else
					{
						m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Symbol (already retrieved) is not of requested type.");
						return null;
					}
				}
				rapi4net.RAPI.IData datawrapped = null;
				int type = (int)RemoteDataType.rtMultiDimensional;
				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat(" wrapped.getData({0})", szName);
				}
				m_ErrorHandler.safeCall(delegate(ref Status status)
				{
					datawrapped = m_Wrapped.getData(ref szName, ref type, ref status);
				}, "get data");

				BaseData data = createData(datawrapped, (RemoteDataType)type, szName);
				if (data is MultiDimAdmin)
				{
					data.setUserUsing();
					return (MultiDimAdmin)data;
				}
				else
				{
					data.internalClose();
					m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Received data is not of multi dim type.");
				}
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
			return null;
		}

		/// <summary>
		/// Procedures use their own case-insensitive cache, keyed by m_Name after init, and each
		/// open marks the procedure as used by the caller.
		/// </summary>
		public IProcedure openProcedure(string szName)
		{
			try
			{
				Procedure procalreadyOpen;
				if (m_RetrievedProcedures.TryGetValue(szName, out procalreadyOpen))
				{
					if (tracer.IsDebugEnabled)
					{
						tracer.DebugFormat("get already open procedure({0})", szName);
					}
					procalreadyOpen.setUserUsing();
					return procalreadyOpen;
				}
				rapi4net.RAPI.IProcedure procwrapped = null;
				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat("wrapped.getProcedure({0})", szName);
				}

				m_ErrorHandler.safeCall(delegate(ref Status status)
				{
					procwrapped = m_Wrapped.getProcedure(ref szName, ref status);
				}, "getProcedure");
				Procedure proc = new Procedure(procwrapped, this, szName);

				proc.init();
				m_RetrievedProcedures.Add(proc.m_Name, proc);
				proc.setUserUsing();
				return proc;
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
				return null;
			}
		}


		/// <summary>
		/// -1 means no explicit deadline, so every wait uses Timeout.
		/// </summary>
		public void updateData()
		{
			updateData(-1);
		}

		/// <summary>
		/// Flushes and refreshes, then clears all changed flags without reporting them and drops
		/// every stream buffer.
		/// </summary>
		public void updateData(int timeout)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("updateData");
			}

			try
			{
				flushAll(true, timeout);
				foreach (DataStatus data in m_RetrievedData.Values)
				{
					if (data.m_changed)
					{
						data.m_changed = false;
					}
				}
				foreach (MultiDimAdmin stream in m_BufferStore)
				{
					stream.removeBuffers();
				}
				m_BufferStore.Clear();
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
		}

		/// <summary>
		/// Appends each cached item whose changed flag is set to changes, so changes must not be
		/// null; e.g. a scalar marked by setScalarDirty and a matrix reported by the remote both
		/// end up in the list.
		/// </summary>
		public void updateData(IList<IData> changes, int timeout = -1)
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("updateData");
			}

			try
			{
				flushAll(true, timeout);
				foreach (DataStatus data in m_RetrievedData.Values)
				{
					if (data.m_changed)
					{
						changes.Add(data.m_data);
						data.m_changed = false;
					}
				}
				foreach (MultiDimAdmin stream in m_BufferStore)
				{
					stream.removeBuffers();
				}
				m_BufferStore.Clear();
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
		}


		/// <summary>
		/// Discards unsent local state without contacting the remote: stream buffers, tuple and
		/// loose element values, and element space buffers. It also zeroes BufferSize and resets
		/// temporary numbering to 0, so the next flush has no labels to realize.
		/// </summary>
		public void clearBuffers()
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("clearBuffers");
			}

			foreach (MultiDimAdmin stream in m_BufferStore)
			{
				stream.removeBuffers();
			}
			m_BufferStore.Clear();

			foreach (Tuple tup in m_TupleStore)
			{
				for (int i = 0; i < tup.m_Dimension; i++)
				{
					tup.internalGetElement(i).reset();
				}
			}

			foreach (Element elem in m_ElementStore)
			{
				elem.reset();
			}
			foreach (ElementSpace elspace in m_ElementSpaces.Values)
			{
				elspace.clearBuffers();
			}
			BufferSize = 0;
			m_LasttemporaryElementNr = s_InitialtemporaryElementNr;
		}

		public IConfig getConfig()
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("getConfig");
			}
			// Returns a clone, so the caller cannot alter the session's own config through the
			// result.
			return m_Config.clone();
		}

		internal ICallBack getUserCallback()
		{
			return m_StoredUserCallBack;
		}

		/// <summary>
		/// Creates the remote session "current" on m_Server with the session callback; needed after
		/// the server-based constructor before any remote call.
		/// </summary>
		internal void activate()
		{
			try
			{
				m_ErrorHandler.safeCall(delegate(ref Status status)
		                                {
		                                    if (logger.IsDebugEnabled)
		                                    {
		                                        logger.Debug("wrapped.createSession");
		                                    }
		                                    m_Wrapped = m_Server.createSession("current", m_CallBack, ref status);
		                                }, "create session");
			}
			catch (InternalException ie)
			{
				m_ErrorHandler.handleException(ie);
			}
		}

		/// <summary>
		/// If the data already being transmitted plus this request would exceed MaxTransmitSize,
		/// everything is sent first. For example, with a maximum of 1000, 900 pending and 200
		/// requested, 1100 &gt; 1000 triggers flibAll before the normal reservation.
		/// </summary>
		internal bool reserveBuffer(int currentTransmitSize, int bytes)
		{
			if (currentTransmitSize + bytes > m_Config.MaxTransmitSize)
			{
				flibAll();
			}
			return reserveBuffer(bytes);
		}

		/// <summary>
		/// Returns true after adding bytes when the total stays within MaxBufferSize. If nothing is
		/// reserved yet the request can never fit and an error is thrown. Otherwise flibAll sends
		/// the buffered data and false says nothing was reserved. For example, with a maximum of
		/// 1000, 800 reserved and 300 requested, flibAll runs and the result is false.
		/// </summary>
		internal bool reserveBuffer(int bytes)
		{
			if (logger.IsDebugEnabled)
			{
				logger.DebugFormat("reserveBuffer ({0})", bytes);
			}

			if (BufferSize + bytes <= m_Config.MaxBufferSize)
			{
				BufferSize += bytes;
				return true;
			}
			if (BufferSize == 0)
			{
				m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "The configured maximum size for buffers (" + m_Config.MaxBufferSize + ") is too small for the first request (" + bytes + ").");
				throw new InternalException();
			}

			flibAll();
			return false;
		}



		/// <summary>
		/// Called before sending a flush: waits until fewer than MaxFlush flushes are outstanding,
		/// by default up to now plus Timeout. On timeout it abandons the round: the count goes to
		/// 0, FlushRequest is incremented so late replies are ignored, buffers are told, all
		/// waiters are woken and FlushException is thrown. Every exit releases the lock.
		/// </summary>
		internal void increaseActiveFlushCount(DateTime? timeout = null)
		{
			
			m_ErrorHandler.dolock();
			
			// we need a deadline until we have to wait
			DateTime deadline;
			if (timeout == null)
			{
				deadline = DateTime.Now + TimeSpan.FromMilliseconds(Timeout );
			}
			else
			{
				deadline = timeout.Value;
			}
			while (true)
			{
				if (m_FlushCount < m_Config.MaxFlush)
				{
					++m_FlushCount;
					m_ErrorHandler.doUnlock();
					return;
				}
				else
				{
					tracer.Debug("waitForFlushesInBackGround");
	 				// A false result means the deadline passed without a signal.
	 				if (!m_ErrorHandler.m_Condition.AwaitUntil(deadline))
					{
						// the flushes are late
						// tell everybody and wake up everybody
						m_FlushCount = 0;
						FlushRequest++;
						foreach (MultiDimAdmin streamAdmin in m_BufferStore)
						{
							streamAdmin.handleTimeOut();
						}
						m_ErrorHandler.m_Condition.SignalAll();
						m_ErrorHandler.doUnlock();
						m_ErrorHandler.storeLocalError(BravozaMessageCode.AM_Communication, "Timeout while waiting for flushes to return.");
						throw new FlushException();
					}
				}
			}
		}

		/// <summary>
		/// One multi-dimensional flush timed out: the round is abandoned as in
		/// increaseActiveFlushCount, and only the other buffers are told, since the timed-out one
		/// reported it.
		/// </summary>
		internal void timeOutMultiDimFlush(MultiDimAdmin timedOut)
		{
			m_ErrorHandler.dolock();
			FlushRequest++;
			m_FlushCount = 0;
			foreach (MultiDimAdmin streamAdmin in m_BufferStore)
			{
				if (streamAdmin != timedOut)
				{
					streamAdmin.handleTimeOut();
				}
			}
			m_ErrorHandler.m_Condition.Signal();
			m_ErrorHandler.doUnlock();
		}

		
		/// <summary>
		/// Acknowledges one flush of the given round; stale request numbers are ignored, so replies
		/// from an abandoned round cannot push the count below the reset value.
		/// </summary>
		internal void decreaseFlib(int requestNr, int buffersize)
		{
			m_ErrorHandler.dolock();

			if (requestNr == FlushRequest)
			{
				--m_FlushCount;
				m_ErrorHandler.m_Condition.Signal();
			}
			m_ErrorHandler.doUnlock();
		}


		internal void closeData(BaseData data)
		{
			m_RetrievedData.Remove(data.m_Name);
			data.dtor();
		}

		/// <summary>
		/// timeout is in seconds, unlike Timeout; a value above 0 becomes one absolute deadline
		/// shared by all waits, e.g. 5 gives now plus 5 s, while 0 or less leaves each wait its own
		/// default. With nothing buffered and no dirty data nothing happens; with dirty data only
		/// outstanding flushes are awaited before refreshing.
		/// </summary>
		internal void flushAll(bool refreshlocaldata, int timeout = -1)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("flushAll");
			}

			try
			{

				DateTime? timeOut = null;
				if (timeout > 0)
				{
					timeOut = DateTime.Now + TimeSpan.FromSeconds(timeout);
				}
	
				if (BufferSize == 0)
				{
					if (!m_DirtyData)
					{
						return;
					}

					waitForFlushes(timeOut);
					if (refreshlocaldata)
					{
						getChangedData();
					}
				}
				else
				{
					flushAllStore(timeOut);
					if (refreshlocaldata)
					{
						getChangedData();
					}
				}
			}
			catch (Session.FlushException)
			{
				handleFlushErrors();
			}
		}

		/// <summary>
		/// When per-data handlers failed, their messages and then the session's are collected, the
		/// list is cleared and one InternalException is thrown; otherwise the session handler
		/// handles its own messages.
		/// </summary>
		internal void handleFlushErrors()
		{
			if (m_DataErrorList.Count > 0)
			{
				List<BravozaMessage> messages = new List<BravozaMessage>();
				foreach (ErrorHandler errh in m_DataErrorList)
				{
					errh.collectMessages(messages);
				}

				m_DataErrorList.Clear();
				m_ErrorHandler.collectMessages(messages);
				throw new InternalException(messages);
			}
			else
			{
				m_ErrorHandler.handleMessages();
			}
		}

		/// <summary>
		/// Phases run in a fixed order, with a wait after each so its replies arrive first. Labels
		/// come first because buffers, tuples and elements are renumbered from temporary to real
		/// element numbers. Set inserts, stream/matrix buffers and set deletes follow, all tagged
		/// with the same FlushRequest.
		/// </summary>
		private void flushAllStore(DateTime? timeout)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("flushAllStore");
			}

			// First wait
			waitForFlushes(timeout);

			// Incremented under the lock because callbacks on other threads compare against it.
			m_ErrorHandler.dolock();
			FlushRequest++;
			m_ErrorHandler.doUnlock();

			realizeLabels(timeout);

			// not that Integer spaces will always be empty, so there will be just one XML request to the other side.
			foreach (ElementSpace es in m_ElementSpaces.Values)
			{
				es.flushSetInserts(FlushRequest, timeout);
			}

			// wait for ready
			waitForFlushes(timeout);

			// Streams and Matrices
			foreach (MultiDimAdmin stream in m_BufferStore)
			{
				stream.flushBuffers(FlushRequest, timeout);
			}

			waitForFlushes(timeout);

			// Flush setdeletes, wait ready
			if (HasSetDeletes)
			{
				foreach (ElementSpace es in m_ElementSpaces.Values)
				{
					es.flushSetDeletes(FlushRequest, timeout);
				}
				HasSetDeletes = false;
				waitForFlushes(timeout);
			}

			// reset the buffersize
			BufferSize = 0;
		}

		/// <summary>
		/// Sends buffered data when a buffer limit is reached, using default deadlines. Without set
		/// deletes it refreshes changes only if any inserts were sent, then sends the buffers
		/// without waiting for them. With set deletes it waits for the buffers, sends the deletes,
		/// waits again and always refreshes, so the change list reflects the deletes.
		/// </summary>
		internal void flibAll()
		{
			logger.Debug("flibAll");
			try
			{
				waitForFlushes();	// may well get a new buffersize here
			
				m_ErrorHandler.dolock();
				FlushRequest++;
				m_ErrorHandler.doUnlock();

				realizeLabels(null);

				// not that Integer spaces will always be empty, so there will be just one XML request to the other side.
				int insertCnt = 0;
				foreach (ElementSpace es in m_ElementSpaces.Values)
				{
					insertCnt += es.flushSetInserts(FlushRequest, null);
				}

				// wait for ready
				waitForFlushes();	// may well get a new buffersize here

				// if no setdeletes we can just pass stream/matrix buffers 
				if (!HasSetDeletes)
				{
					if (insertCnt > 0)
					{
						// only if really something changed on the other side get the change list
						getChangedData();
					}
					tracer.Debug("flibAll: real flibs");
					foreach (MultiDimAdmin stream in m_BufferStore)
					{
						stream.flushBuffers(FlushRequest, null);
					}
					BufferSize = 0;
				}
				else
				{
					// first wait for stream/matrix buffer flushes to be ready!
					foreach (MultiDimAdmin stream in m_BufferStore)
					{
						stream.flushBuffers(FlushRequest, null);
					}
					waitForFlushes();	// may well get a new buffersize here

					// flush setdeletes, wait ready
					foreach (ElementSpace es in m_ElementSpaces.Values)
					{
						es.flushSetDeletes(FlushRequest, null);
					}
					HasSetDeletes = false;
					waitForFlushes();	// may well get a new buffersize here

					// reset the buffersize
					BufferSize = 0;

					// always get the change list, but not faster then setdeletes will happen 
					getChangedData();
				}
			}
			catch (Session.FlushException)
			{
				handleFlushErrors();
			}
		}



		/// <summary>
		/// Default deadline: now plus Timeout milliseconds.
		/// </summary>
		internal void waitForFlushes()
		{
			DateTime until = DateTime.Now + TimeSpan.FromMilliseconds(Timeout);
			internalWaitForFlushes(until);
		}

		internal void waitForFlushes(DateTime? until)
		{
			
			if (until == null)
			{
				until = DateTime.Now + TimeSpan.FromMilliseconds(Timeout);
			}
			internalWaitForFlushes(until.Value);
		}

		/// <summary>
		/// Waits under the lock until every flush is acknowledged. On deadline it abandons the
		/// round, then outside the lock tells every cached item through onFlushesTimeOut and
		/// throws. Even when all flushes returned, a stored session error or any failed per-data
		/// handler also ends in FlushException.
		/// </summary>
		private void internalWaitForFlushes(DateTime until)
		{
			m_ErrorHandler.dolock();

			// wait until all flushes are back (reset to zero)
			while (m_FlushCount > 0)
			{
				try
				{
                    if (tracer.IsDebugEnabled)
                    {
                        tracer.DebugFormat("wait for flushes until {0} (unlocking)", until);
                    }
                    // wait until timeout. When woke up the call back handling received the result from the wrapped server.
					// Or it could be an interrupt, in that case we will exit as well.
					if (!m_ErrorHandler.m_Condition.AwaitUntil(until))
					{
						// apparently it timed out, be careful not to time out too often.
						if (tracer.IsDebugEnabled)
						{
							tracer.Debug("woke up (locked)");
						}
						FlushRequest++;
						m_FlushCount = 0;
						m_ErrorHandler.doUnlock();
						foreach (DataStatus data in m_RetrievedData.Values)
						{
							data.m_data.onFlushesTimeOut();
						}
						m_ErrorHandler.storeLocalError(BravozaMessageCode.AM_Communication, "Timeout while waiting for flushes to return.");
						throw new FlushException();
					}
				}
				catch (System.Threading.ThreadInterruptedException iex)
				{
					m_ErrorHandler.doUnlock();
					m_ErrorHandler.storeLocalError(BravozaMessageCode.AM_Internal, "unexpected intertupted exception: " + iex.Message);
					throw new FlushException();
				}
			}
			m_ErrorHandler.doUnlock();
			if (m_ErrorHandler.hasError() || (m_DataErrorList.Count > 0))
			{
				throw new Session.FlushException();
			}
		}

		internal void waitForRealizeLabels()
		{
			DateTime until = DateTime.Now + TimeSpan.FromMilliseconds(Timeout);
			internalWaitForRealizeLabels(until);
		}

		internal void waitForRealizeLabels(DateTime? until)
		{
			if (until == null)
			{
				until = DateTime.Now + TimeSpan.FromMilliseconds(Timeout);
			}
			internalWaitForRealizeLabels(until.Value);
		}

		/// <summary>
		/// Waits until renumbered callbacks bring the temporary counter back to 0, checking for a
		/// stored error on each pass. On deadline the round is abandoned and the counter reset, so
		/// the next flush does not wait for those labels again.
		/// </summary>
		private void internalWaitForRealizeLabels(DateTime until)
		{
			m_ErrorHandler.dolock();
			// wait until all new element numbers are back
			while (true)
			{
				if (m_ErrorHandler.hasError())
				{
					m_ErrorHandler.doUnlock();
					throw new FlushException();
				}
				if (m_LasttemporaryElementNr == s_InitialtemporaryElementNr)
				{
					break;
				}
				try
				{
					if (tracer.IsDebugEnabled)
					{
						tracer.DebugFormat("wait for new elementnumbers ({0} ms) (unlocking)", Timeout);
					}
					if (!m_ErrorHandler.m_Condition.AwaitUntil(until))
					{
						// apparently it timed out, be careful not to time out too often.
						FlushRequest++;
						m_LasttemporaryElementNr = s_InitialtemporaryElementNr;
						m_ErrorHandler.doUnlock();
						m_ErrorHandler.storeLocalError(BravozaMessageCode.AM_Communication, "Timeout while waiting for new elementnumbers.");
						throw new FlushException();
					}
				}
				catch (System.Threading.ThreadInterruptedException iex)
				{
					m_ErrorHandler.doUnlock();
					m_ErrorHandler.storeLocalError(BravozaMessageCode.AM_Internal, "unexpected intertupted exception: " + iex.Message);
					throw new FlushException();
				}
			}
			m_ErrorHandler.doUnlock();

		}


		/// <summary>
		/// One slot per temporary number plus index 0, e.g. a counter of -3 gives 4 slots, indices
		/// 1 to 3 mapping -1 to -3.
		/// </summary>
		internal void prepareRenumberArray()
		{
			m_TemporaryToNewElNrs = new int[-m_LasttemporaryElementNr + 1];
		}

		/// <summary>
		/// Only when temporary numbers were handed out are the spaces asked to realize labels for
		/// this round and the results awaited. Then the static stack element number (when negative)
		/// and all buffers are mapped. Tuples and elements are renumbered in every case, with a
		/// null array when nothing was temporary.
		/// </summary>
		private void realizeLabels(DateTime? timeout)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug("realizeLabels");
			}

			m_TemporaryToNewElNrs = null;
			if (m_LasttemporaryElementNr != s_InitialtemporaryElementNr)
			{
				prepareRenumberArray();
				foreach (ElementSpace elSpace in m_ElementSpaces.Values)
				{
					elSpace.realizeLabels(FlushRequest);
				}

				waitForRealizeLabels(timeout);

				if (logger.IsDebugEnabled)
				{
					logger.Debug("start renumbering");
				}

				if (ElementSpace.StackElnr < 0)
				{
					ElementSpace.StackElnr = m_TemporaryToNewElNrs[-ElementSpace.StackElnr];
				}
				foreach (MultiDimAdmin stream in m_BufferStore)
				{
					stream.renumberBuffers(m_TemporaryToNewElNrs);
				}
			}
			foreach (Tuple tuple in m_TupleStore)
			{
				tuple.renumber(m_TemporaryToNewElNrs);
			}

			foreach (Element elem in m_ElementStore)
			{
				elem.renumber(m_TemporaryToNewElNrs);
			}
			m_TemporaryToNewElNrs = null;
		}
		
		/// <summary>
		/// Fetches changed data names with versions and changed element space names from the
		/// remote, updating data before spaces.
		/// </summary>
		internal void getChangedData()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("wrapped.getChangedData()");
			}
			IList<DataChange> changedData = new List<DataChange>();
			string[] changedES = new string[0];
			m_ErrorHandler.safeCall(delegate(ref Status status)
			{
				m_Wrapped.getChanged(ref changedData, ref changedES, ref status);
			}, "getChanged");

			onDataChange(changedData);
			onElementSpaceChange(changedES);
		}

		/// <summary>
		/// Each listed name must be a cached element space; an unknown one is reported as an
		/// internal error.
		/// </summary>
		internal void onElementSpaceChange(string[] changedES)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("onElementSpaceChange");
			}
			foreach (string name in changedES)
			{
				ElementSpace es;
				if (m_ElementSpaces.TryGetValue(name, out es))
				{
					es.onChanged();
				}
				else
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Unknown elementspace " + name + ".");
				}
			}
		}

		/// <summary>
		/// Clears m_DirtyData under the lock since the remote state is now known. A cached item's
		/// flag becomes whether the user is using it, and it receives the new version; names no
		/// longer cached are logged and skipped.
		/// </summary>
		internal void onDataChange(IList<DataChange> changedData)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("onDataChange");
			}

			// set DirtyData to false 
			m_ErrorHandler.dolock();
			m_DirtyData = false;
			m_ErrorHandler.doUnlock();

			foreach (DataChange change in changedData)
			{
				DataStatus data;
				if (m_RetrievedData.TryGetValue(change.DataName, out data))
				{
					data.m_changed = data.m_data.usedByUser();
					data.m_data.onChanged(change.DataVersion);
				}
				else
				{
					if (logger.IsWarnEnabled)
					{
						logger.WarnFormat("data {0} is no longer active, ignoring onDataChange", change.DataName);
					}
				}
			}
		}


		/// <summary>
		/// Releases bytes earlier reserved through reserveBuffer.
		/// </summary>
		internal void returnBufferSize(int bytes)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("returnBufferSize({0})", bytes);
			}
			BufferSize -= bytes;
		}

		internal void closeElement(Element element)
		{
			m_ElementStore.Remove(element);
			element.dtor();
		}

		internal void registerElement(Element element)
		{
			m_ElementStore.Add(element);
		}

		internal void registerTuple(Tuple tuple)
		{
			m_TupleStore.Add(tuple);
		}

		internal void closeTuple(Tuple tuple)
		{
			m_TupleStore.Remove(tuple);
			tuple.dtor();
		}

		/// <summary>
		/// Only logs; no session state changes here.
		/// </summary>
		internal void serverShutdown()
		{
			if (logger.IsInfoEnabled)
			{
				logger.Info("serverShutdown");
			}
		}

		/// <summary>
		/// Returns the mapping only to callbacks of the current round; stale rounds get null.
		/// </summary>
		internal int[] getRenumberArray(int requestNr)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("getRenumberArray");
			}
			int[] renumberArray = null;
			m_ErrorHandler.dolock();
			if (requestNr == FlushRequest)
			{
				renumberArray = m_TemporaryToNewElNrs;
			}
			m_ErrorHandler.doUnlock();
			return renumberArray;
		}

		/// <summary>
		/// Each callback reports how many temporary numbers it resolved, moving the counter toward
		/// 0; e.g. from -5, replies of 3 and 2 give -2 and then 0, which ends
		/// internalWaitForRealizeLabels.
		/// </summary>
		internal void renumbered(int requestNr, int nrhandled)
		{
			
			if (tracer.IsDebugEnabled)
			{
				tracer.Debug("renumbered");
			}
			m_ErrorHandler.dolock();
			if (requestNr == FlushRequest)
			{			
				m_LasttemporaryElementNr += nrhandled;
				m_ErrorHandler.m_Condition.SignalAll();
			}
			m_ErrorHandler.doUnlock();
		}

		/// <summary>
		/// Pre-decrement: the first call after a reset returns -1, the next -2.
		/// </summary>
		internal int temporaryElementNr()
		{
			return --m_LasttemporaryElementNr;
		}


		/// <summary>
		/// A new label space gets its data object and callback, and the callback is activated with
		/// the core before the remote getElementSpace call that receives it; the space is cached
		/// only after init succeeds.
		/// </summary>
		internal ElementSpace getCreateElementSpace(string szName)
		{
			ElementSpace elSpace;
			if (m_ElementSpaces.TryGetValue(szName, out elSpace))
			{
				if (tracer.IsDebugEnabled)
				{
					tracer.DebugFormat("get already open elementSpace({0})", szName);
				}
				return elSpace;
			}

			// create new ElementSpace
			LabelElementSpaceData lesd = new LabelElementSpaceData(this);
			LabelElementSpace les = new LabelElementSpace(lesd, this, szName);
			LabelElementSpaceCallBack cb = new LabelElementSpaceCallBack(lesd);
			les.setCallBack(cb);
			Core.activate(cb);
			rapi4net.RAPI.IElementSpace wrappedes = null;
			if (logger.IsDebugEnabled)
			{
				logger.DebugFormat("wrapped.getElementSpace({0})", szName);
			}
			m_ErrorHandler.safeCall(delegate(ref Status status)
			{
				wrappedes = m_Wrapped.getElementSpace(szName, cb, ref status);
			}, "getElementSpace");
			les.init(wrappedes);			
			m_ElementSpaces.Add(szName, les);
			return les;
		}


		/// <summary>
		/// A cached set has its reference count raised; a cached item of another kind reports
		/// invalid use. Otherwise the remote is asked for rtAnySet, and the result is built as one
		/// of the three set kinds and cached with Add under the set's own Name.
		/// </summary>
		internal BaseSet internalGetSet(string szName)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("internalGetSet");
			}

			DataStatus open;
			if (m_RetrievedData.TryGetValue(szName, out open))
			{
				if (open.m_data is BaseSet)
				{
					if (tracer.IsDebugEnabled)
					{
						tracer.DebugFormat("get already open set {0}", szName);
					}
					BaseSet set = (BaseSet)open.m_data;
					set.increaseRefCnt();
					return set;
				}
				m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Symbol (already retrieved) is not of requested type.");
				return null;
			}
			else
			{
				rapi4net.RAPI.IData datawrapped = null;
				int type = (int)RemoteDataType.rtAnySet;
				if (logger.IsInfoEnabled)
				{
					logger.InfoFormat(" wrapped.getData({0})", szName);
				}
				m_ErrorHandler.safeCall(delegate(ref Status status)
				{
					datawrapped = m_Wrapped.getData(ref szName, ref type, ref status);
				}, "getData");

				RemoteDataType setType = (RemoteDataType)type;
				BaseSet ret = null;
				switch (setType)
				{
					case RemoteDataType.rtSubSet:
						ret = new LabelSubSet(datawrapped, this, szName);
						break;
					case RemoteDataType.rtIntSet:
						ret = new IntegerSubSet(datawrapped, this, szName);
						break;
					case RemoteDataType.rtRootSet:
						ret = new LabelRootSet(datawrapped, this, szName);
						break;
					default:
						m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Unexpected identifier type: " + type.ToString() + " for identifier " + szName + ".");
						break;
				}
				ret.init();
				m_RetrievedData.Add(ret.Name, new DataStatus(ret));
				return ret;
			}
		}

		/// <summary>
		/// The scalar must already be cached; marking the session dirty makes the next flushAll
		/// wait and refresh even with empty buffers.
		/// </summary>
		internal void setScalarDirty(BaseScalar scalar)
		{
			m_RetrievedData[scalar.Name].m_changed = true;
			m_DirtyData = true;
		}

		internal void registerBuffering(MultiDimAdmin admin)
		{
			m_BufferStore.Add(admin);
		}

		/// <summary>
		/// Read under the lock so callers tag their requests with a consistent round number.
		/// </summary>
		internal int getCurrentRequestNr()
		{
			int requestNr;
			m_ErrorHandler.dolock();
			requestNr = FlushRequest;
			m_ErrorHandler.doUnlock();
			return requestNr;
		}

		internal armi4net.ICore getCore()
		{
			return Core;
		}

		internal void stopBuffering(MultiDimAdmin admin)
		{
			m_BufferStore.Remove(admin);
		}

		internal void setDirty()
		{
			m_DirtyData = true;;
		}

		/// <summary>
		/// Looks only in the data cache; null means the argument is not open.
		/// </summary>
		internal BaseData findProcedureArgument(string name)
		{
			if (tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("findProcedureArgument({0})", name);
			}
			DataStatus data;
			if (m_RetrievedData.TryGetValue(name, out data))
			{
				return data.m_data;
			}
			else
			{
				// for now return null, and leave it to the invoker to issue an exception if needed.
				return null;
			}
		}

		internal void closeProcedure(Procedure procedure)
		{
			m_RetrievedProcedures.Remove(procedure.m_Name);
			procedure.dtor();
		}

		/// <summary>
		/// Empty until openProject sets the name.
		/// </summary>
		public override string ToString()
		{
			return m_ProjectName;
		}

		internal void signalDelete()
		{
			HasSetDeletes = true;
		}

		internal void registerFilter(Filter filter)
		{
			m_FilterStore.Add(filter);
		}

		internal void closeFilter(Filter filter)
		{
			m_FilterStore.Remove(filter);
			filter.dtor();
		}


		/// <summary>
		/// For the current round, records the status in the session handler and returns that
		/// handler's result; stale rounds give false. The flush count is not changed.
		/// </summary>
		internal bool callbackOK(int requestNr, Status status)
		{
			m_ErrorHandler.dolock();
			bool ok = false;
			if (requestNr == FlushRequest)
			{
				ok = m_ErrorHandler.setStatus_nolock(status);
			}
			m_ErrorHandler.doUnlock();
			return ok;
		}

		/// <summary>
		/// Acknowledges one flush of the current round: stores its status, lowers the count and
		/// wakes one waiter.
		/// </summary>
		internal void flushOK(int requestNr, Status status)
		{
			m_ErrorHandler.dolock();
			if (requestNr == FlushRequest)
			{
				m_ErrorHandler.setStatus_nolock(status);
				--m_FlushCount;
				m_ErrorHandler.m_Condition.Signal();
			}
			m_ErrorHandler.doUnlock();
		}

		/// <summary>
		/// The status goes to the given per-data handler, and a failing handler is added to
		/// m_DataErrorList so the wait routines throw. Returns whether the reply belonged to the
		/// current round.
		/// </summary>
		internal bool flushOK(int requestNr, Status status, ErrorHandler errorHandler)
		{
			m_ErrorHandler.dolock();
			bool doThis = (requestNr == FlushRequest);
			if (doThis)
			{
				if (!errorHandler.setStatus_nolock(status))
				{
					m_DataErrorList.Add(errorHandler);
				}
				--m_FlushCount;
				m_ErrorHandler.m_Condition.Signal();
			}
			m_ErrorHandler.doUnlock();
			return doThis;
		}

		/// <summary>
		/// Only a SessionStub can be probed: it sends request 0 with the core's heartbeat timeout.
		/// Any other non-null wrapped session counts as alive and null counts as dead; any
		/// exception is logged and gives false.
		/// </summary>
		internal bool isRemoteAlive()
		{
			try
			{
				int timeout = Core.getConfig().HeartbeatInvokeTimeout;

				SessionStub s = m_Wrapped as SessionStub;
				if (s == null)
				{
					if (m_Wrapped != null) // is mock???
					{
						return true;
					}
					return false;
				}

				IRemoteObject ro = s.getRemoteObject();
				heartbeat_Result result = new heartbeat_Result();

				ro.createRequest(0, result, timeout).execute();
			
				return true;
			}
			catch (Exception e)
			{
				logger.Error("isRemoteAlive", e);
			}
			return false;
		}

		/// <summary>
		/// Drops the references without closing them, so a later close skips the remote close and
		/// the child process close.
		/// </summary>
		internal void throwAwaySession()
		{
			m_Wrapped = null;
			m_ChildProcess = null;
		}

	}
}
