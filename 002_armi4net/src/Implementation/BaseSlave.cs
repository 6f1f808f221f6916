/*
 * Runs a slave process's life cycle against its master. The constructor reads the master URI,
 * master name and slave id from the supplied environment dictionary. run activates the slave in
 * the core, looks up the master, registers with it, starts heartbeat monitoring and then blocks in
 * awaitTerminate. Either terminate or heartbeatFail sets the terminate flag under the shared lock
 * and wakes the waiter. After waking, run cancels the heartbeat and unregisters only when
 * registration succeeded and the heartbeat did not fail. It then notifies the user process,
 * deactivates, and returns the recorded result code, which is 0 when nothing failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using log4net;
using armi4net.SlaveMaster;
using System.Collections;
using Spring.Threading.Locks;

namespace armi4net.Implementation
{
  class BaseSlave: SlaveSkeleton, IHeartbeatMonitorCallback
  {
    // environment variable names used to pass the bootstrap info to the slave process
    internal const string g_MasterURIEnvVar = "PDT_MASTER_URI";
    internal const string g_MasterNameEnvVar = "PDT_MASTER_NAME";
    internal const string g_ProcessIdEnvVar = "PDT_PROCID";

    //
    private ILock m_Lock;
    /// <summary>
    /// Condition of m_Lock; awaitTerminate waits on it, and terminate and heartbeatFail signal it.
    /// </summary>
    private ICondition m_Cond;

    // environment variables (fixed)
    private string m_strMasterURI;
    private string m_strMasterName;
    private string m_strSlaveId;

    //
    private ICore m_Core;

    // user code
    private ISlaveProcess m_SlaveProcess;

    //
    private IHeartbeatMonitor m_HeartbeatMonitor;

    // runtime state
    private bool m_bTerminate;
    private bool m_bHeartbeatFailed;
    /// <summary>
    /// Value returned by run; it stays 0 unless a failure stores a resultCode value.
    /// </summary>
    private int m_ReturnCode;

    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal BaseSlave(Core aThis, ISlaveProcess slaveProcess, IDictionary env)
    {
      // true requests a fair lock, so waiting threads acquire it in arrival order.
      m_Lock = new ReentrantLock(true);
      m_Cond = m_Lock.NewCondition();

      m_bTerminate = false;
      m_bHeartbeatFailed = false;
      m_ReturnCode = 0;

      // get bootstrap info
      m_Core = aThis;
      m_SlaveProcess = slaveProcess;

      // A missing variable becomes an empty string rather than an error, so run still attempts the
      // lookup with that empty URI or name.
      m_strMasterURI = env.Contains(g_MasterURIEnvVar) ? (string) env[g_MasterURIEnvVar] : "";
      m_strMasterName = env.Contains(g_MasterNameEnvVar) ? (string) env[ g_MasterNameEnvVar] : "";
      m_strSlaveId = env.Contains(g_ProcessIdEnvVar) ? (string) env[g_ProcessIdEnvVar] : "";
    }

    #region slave interface
    
    /// <summary>
    /// The flag is set under the lock before signalling, and awaitTerminate tests the flag first,
    /// so a terminate that comes before run starts waiting is not lost.
    /// </summary>
    public override void terminate()
    {
      m_Lock.Lock();
      try
      {
        m_bTerminate = true;

        m_Cond.SignalAll();
      }
      finally
      {
        m_Lock.Unlock();
      }
    }

    #endregion slave interface

    #region IHeartbeatCallback

    public void heartbeatSuccess(IObject theObject)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("heartbeatSuccess");

      m_SlaveProcess.onMasterHeartbeat();
    }

    /// <summary>
    /// Besides ending the wait, m_bHeartbeatFailed makes run skip cancelling the monitor and
    /// unregistering with the master; the return code becomes CONN_ESTAB_FAIL.
    /// </summary>
    public bool heartbeatFail(IObject theObject)
    {
      m_Lock.Lock();
      try
      {
        m_SlaveProcess.onMasterHeartbeatFail();

        m_bTerminate = true;
        m_bHeartbeatFailed = true;
        m_ReturnCode = (int)resultCode.CONN_ESTAB_FAIL;

        m_Cond.SignalAll();
      }
      finally
      {
        m_Lock.Unlock();
      }

      return false;
    }

    public void heartbeatCancelled(IObject theObject)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("heartbeatCancelled");
    }

    #endregion

    internal int run()
    {
      try
      {
        m_Core.activate(this);

        if (logger.IsDebugEnabled)
          logger.Debug("requesting object '" + m_strMasterName + "' @ '" + m_strMasterURI + "'");

        // A null result goes to the else branch and returns CONN_ESTAB_FAIL without calling any
        // slave process hooks.
        IRemoteObject remoteObj = m_Core.getRemoteObjectRegister(m_strMasterURI).lookupRemoteObject(m_strMasterName);

        if (remoteObj != null)
        {
          if (logger.IsDebugEnabled)
            logger.Debug("narrowing down the MasterStub");

          IMaster master = m_Core.createStub<IMaster>(remoteObj);
          
          // pass the Core and signal that the slave is about to get up and running
          m_SlaveProcess.onActivateServices(m_Core);

          //
          bool bCloseConnection = true;

          // tell the master that we are ready
          try
          {
            if (logger.IsDebugEnabled)
              logger.Debug("registering with master");

            // If this throws a TimeOutException or UserException, bCloseConnection stays true.
            // Heartbeat setup, the termination wait and unregistering are then skipped, and run
            // goes straight to onDeactivateServices with REQUEST_FAIL.
            master.registerSlave(this, m_strSlaveId);

            // proceed
            bCloseConnection = false;
          }
          catch (armi4net.TimeOutException e)
          {
            if (logger.IsErrorEnabled)
              logger.Error("run: ", e);

            m_ReturnCode = (int)resultCode.REQUEST_FAIL;
            bCloseConnection = true;
          }
          catch (armi4net.UserException e)
          {
            if (logger.IsErrorEnabled)
              logger.Error("run: ", e);

            m_ReturnCode = (int)resultCode.REQUEST_FAIL;
            bCloseConnection = true;
          }

          if (!bCloseConnection)
          {
            //
            if (logger.IsDebugEnabled)
              logger.Debug("setting up heartbeat monitoring");

            m_HeartbeatMonitor = m_Core.addHeartbeatMonitor(master, remoteObj, this);

            // 9.  Wait for termination signal
            if (logger.IsDebugEnabled)
              logger.Debug("awaiting termination signal");

            awaitTerminate();
          }

          // 10. unregister
          if (!m_bHeartbeatFailed && !bCloseConnection)
          {
            if (logger.IsDebugEnabled)
              logger.Debug("terminating heartbeat monitoring");

            m_HeartbeatMonitor.cancel();

            if (logger.IsDebugEnabled)
              logger.Debug("unregistering with master");

            master.unregisterSlave(m_strSlaveId);
          }

          // pass the Core (because we instantiated it) to the last one who leaves :)
          m_SlaveProcess.onDeactivateServices(m_Core);

          master = null;
        }
        else
        {
          if (logger.IsErrorEnabled)
            logger.Error("error: unable to retrieve master with name '" + m_strMasterName + "'");

          m_ReturnCode = (int)resultCode.CONN_ESTAB_FAIL;
        }

        // Only reached when no exception escapes. A TimeOutException or UserException from the
        // lookup, stub creation or unregister skips deactivate and returns COMM_FAIL.
        m_Core.deactivate(this);
      }
      catch (armi4net.TimeOutException e)
      {
        if (logger.IsErrorEnabled)
          logger.Error("run: ", e);

          m_ReturnCode = (int)resultCode.COMM_FAIL;
      }
      catch (armi4net.UserException e)
      {
        if (logger.IsErrorEnabled)
          logger.Error("run: ", e);

        m_ReturnCode = (int)resultCode.COMM_FAIL;
      }

      return m_ReturnCode;
    }

    /// <summary>
    /// The loop re-checks the flag after each wakeup, and the uninterruptible wait means thread
    /// interrupts cannot end it; only terminate or heartbeatFail can.
    /// </summary>
    private void awaitTerminate()
    {
      m_Lock.Lock();
      try
      {
        while (!m_bTerminate)
        {
          m_Cond.AwaitUninterruptibly();
        }
      }
      finally
      {
        m_Lock.Unlock();
      }
    }
  }
}
