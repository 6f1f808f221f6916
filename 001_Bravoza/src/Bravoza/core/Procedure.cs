/*
 * Wraps a remote procedure handle. `init` registers a `ProcedureCallBack` with the session core
 * and asks the wrapped procedure for its argument count. `getArgument` fetches argument data once
 * and reuses it by name through the session. `run` sends argument names and then blocks in
 * `ProcedureShared` until the run finishes, times out, is aborted or loses its heartbeat.
 * `InternalException` is routed to the error handler, except in `init`, which tears down and
 * rethrows. `close` is counted against `setUserUsing` calls.
 */
using System;
using System.Reflection;
using log4net;
using Spring.Threading;

namespace Bravoza.core
{
	internal sealed class Procedure: IProcedure, IBravozaObject
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType);

		internal const int RETURN_ERROR= -1;

		internal string m_Name;
		rapi4net.RAPI.IProcedure m_Wrapped;
		ProcedureCallBack m_CallBack;
		ProcedureShared m_ErrorHandler;
		Session m_Session;

		string[] m_ArgumentNames;
		int m_nArgs;

		int m_TimeoutAbort= -1;

		/// <summary>
		/// Number of open user handles; `close` releases the remote procedure only when this drops
		/// to zero or below.
		/// </summary>
		int m_UsedByUser;

		public Procedure(rapi4net.RAPI.IProcedure wrapped, Session session, string name)
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: ctor", name);
			}
			m_Wrapped= wrapped;
			m_Session= session;
			m_Name= name;
			m_ErrorHandler= new ProcedureShared(session, m_Name);
		}

		/// <summary>
		/// Needs `m_CallBack`, so it only works after `init` has created the callback.
		/// </summary>
		internal void dtor()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: dtor", m_Name);
			}
			m_CallBack.deactivate();
			m_Wrapped= null;
			m_CallBack= null;
			m_ErrorHandler= null;
			m_Session= null;
			m_Name= null;
			m_ArgumentNames= null;
		}

		internal void setUserUsing()
		{
			m_UsedByUser++;
		}

		public override String ToString()
		{
			return m_Name;
		}

		internal void init()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: init", m_Name);
			}
			m_CallBack= new ProcedureCallBack(m_ErrorHandler);
			m_Session.getCore().activate(m_CallBack);
			if(logger.IsDebugEnabled)
			{
				logger.DebugFormat("{0}: wrapped.initProcedure()", m_Name);
			}
			try
			{
				m_Session.m_ErrorHandler.safeCall(delegate(ref rapi4net.RAPI.Status status)
													{
														m_nArgs= m_Wrapped.initProcedure(m_CallBack, ref status);
													},
													"initiating the data");
				// Entries stay null until `getArgument` fills in the name of each argument
				// fetched.
				m_ArgumentNames= new String[m_nArgs];
			}
			catch(InternalException ex)
			{
				// On failure the remote handle is closed and every field cleared before the
				// exception goes on to the caller.
				m_Wrapped.close();
				dtor();
				throw ex;
			}
		}

		#region Procedure Members

		public void close()
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: close", m_Name);
			}
			// Decrements first, so a handle still held by another user keeps the procedure open.
			if(--m_UsedByUser > 0)
				return;
			try
			{
				// Only arguments fetched earlier have names, so only their session data is closed.
				for(int i= 0; i < m_nArgs; i++)
				{
					if(m_ArgumentNames[i] != null)
					{
						BaseData data= m_Session.findProcedureArgument(m_ArgumentNames[i]);
						if(data != null)
							data.closeAll();
					}
				}
				m_Wrapped.close();
				m_Session.closeProcedure(this);
			}
			catch(InternalException ex)
			{
				m_ErrorHandler.handleException(ex);
			}
		}

		public int getNumberOfArguments()
		{
			if(tracer.IsDebugEnabled)
			{
				tracer.DebugFormat("{0}: getNumberOfArguments", m_Name);
			}
			return m_nArgs;
		}

		public IData getArgument(int index)
		{
			try
			{
				// Out-of-range indexes go to `localError`, with a separate message when the
				// procedure has no arguments at all.
				if(index >= m_nArgs || index < 0)
				{
					if(m_nArgs == 0)
						m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Procedure has no arguments.");
					else
						m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Argument index out of bounds.");
				}
				// A stored name means the argument was fetched before, so the session's data
				// object is reused and its user count raised.
				if(m_ArgumentNames[index] != null)
				{
					BaseData data= m_Session.findProcedureArgument(m_ArgumentNames[index]);
					if(data != null)
					{
						data.setUserUsing();
						return data;
					}
				}
				rapi4net.RAPI.IData datawrapped= null;
				// The wrapped `getArgument` fills `type` and `name` by reference, and `type` then
				// picks the `Session.RemoteDataType` for `createData`.
				int type= 1;
				string name= "";
				if(logger.IsDebugEnabled)
				{
					logger.DebugFormat("{0}: wrapped.getArgument({1})", m_Name, index);
				}
				m_ErrorHandler.safeCall(delegate(ref rapi4net.RAPI.Status status)
										{
											datawrapped= m_Wrapped.getArgument(index, ref type, ref name, ref status);
										}
										, "getArgument");
				if(datawrapped == null)
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_Internal, "Argument could not be retrieved.");
				}
				m_ArgumentNames[index]= name;
				BaseData retval= m_Session.createData(datawrapped, (Session.RemoteDataType)type, m_ArgumentNames[index]);
				retval.setUserUsing();
				return retval;
			}
			catch(InternalException ex)
			{
				m_ErrorHandler.handleException(ex);
			}
			return null;
		}

		public int run(params IData[] args)
		{
			return run(-1, args);
		}

		/// <summary>
		/// Abort the current procedure. Cancel Run may need to be done afterwards
		/// </summary>
		/// <param name="timeout">Representation of the timeout that needs to be returned while
		/// running. Aborting itself is asynchoneous.</param>
		/// <returns>Whether the procedure was running.</returns>
		public bool abort(int timeout)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: aborting procedure (timeout: {1})", m_Name, timeout);
			}
			// Kept so that `run`, once the wait reports aborted, waits this long for the cancel.
			m_TimeoutAbort= timeout;
			return m_ErrorHandler.abort();
		}

		/// <summary>
		/// Records the error before asking the remote side to cancel, and waits for confirmation
		/// only when `WaitForProcedureCancel` is set.
		/// </summary>
		private void cancel(BravozaMessageCode code, string message, int timeout)
		{
			m_ErrorHandler.storeLocalError(code, message);
			if(logger.IsDebugEnabled)
			{
				logger.DebugFormat("{0}: wrapped.cancelrun", m_Name);
			}
			m_Wrapped.cancelRun();
			if(m_Session.getConfig().WaitForProcedureCancel)
			{
				m_ErrorHandler.waitForCancel(timeout);
			}
		}

		public int run(int timeout, params IData[] args)
		{
			if(logger.IsInfoEnabled)
			{
				logger.InfoFormat("{0}: run(timeout : {1}) ", m_Name, timeout);
			}
			try
			{
				// A fresh run number lets `ProcedureShared` ignore finish or cancel callbacks left
				// over from earlier runs.
				int runnr= m_ErrorHandler.prepareNewRun();
				if(args.Length != m_nArgs)
				{
					m_ErrorHandler.localError(BravozaMessageCode.AM_InvalidUse, "Incorrect number of arguments.");
				}
				m_Session.flushAll(false, -1);
				string[] names= new String[args.Length];
				for(int i= 0; i < args.Length; i++)
				{
					names[i]= args[i].Name;
				}
				if(logger.IsDebugEnabled)
				{
					logger.DebugFormat("{0}: wrapped.run(runnr:{1})", m_Name, runnr);
				}
				m_Wrapped.run(runnr, names);
				// Stays -1 unless the wait reports finished and copies in the remote result.
				int ret= -1;
				ProcedureShared.FinishStatus status= m_ErrorHandler.waitForFinish(timeout, ref ret);
				switch(status)
				{
				case ProcedureShared.FinishStatus.timeout:
					cancel(BravozaMessageCode.AM_Communication, "Time out while waiting for procedure to finish.", timeout);
					break;
				case ProcedureShared.FinishStatus.aborted:
					cancel(BravozaMessageCode.AM_Aborted, "Procedure was aborted.", m_TimeoutAbort);
					break;
				case ProcedureShared.FinishStatus.hearbeatFail:
					m_ErrorHandler.storeLocalError(BravozaMessageCode.AM_Communication, "BRAVOZA session does not respond.");
					m_ErrorHandler.handleMessages();
					return RETURN_ERROR;
					// no cancel run needed, since bravoza session is gone
				}
				// Timeout and abort fall through to here after cancelling, so changed data is
				// still pulled and `hasError` decides the final return.
				m_Session.getChangedData();
				if(m_ErrorHandler.hasError())
				{
					m_ErrorHandler.handleMessages();
					ret= Procedure.RETURN_ERROR;
				}
				return ret;
			}
			catch(InternalException ex)
			{
				m_ErrorHandler.handleException(ex);
				return Procedure.RETURN_ERROR;
			}
		}

		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		#endregion
	}
}
