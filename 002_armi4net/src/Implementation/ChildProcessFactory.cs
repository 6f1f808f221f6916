using System;
using log4net;
using System.Reflection;
using System.Diagnostics;
using Spring.Threading.Locks;
using armi4net.SlaveMaster;

namespace armi4net.Implementation
{
  class ChildProcessFactory : IChildProcessFactory
  {
    //
    private ILock m_Lock;

    // the local core object that should be used to establish the child master call back to
    private ICore m_Core;

    // the name the slaves should use to connect to the child master 
    private string m_strMasterName;

    // the reference to the object we create in a core object registry to facilitate the call back
    // pattern for the slaves.
    private MasterImpl m_Master;
        
    // the reference to the listen service we create to facility that the views can call back
    private IConnectionService m_Svc;

    // manages forking the slave process
    private ProcessStarter m_ProcessStarter;

    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ChildProcessFactory(ICore core, string strName)
    {
      m_Lock = new ReentrantLock(true);

      m_Core = core;
      m_strMasterName = strName;
      m_ProcessStarter = new ProcessStarter();
    }

    internal ChildProcessFactory(ICore core, string strName, ProcessStarter ps)
    {
      m_Lock = new ReentrantLock(true);

      m_Core = core;
      m_strMasterName = strName;
      m_ProcessStarter = ps;
    }

    #region IChildProcessFactory

    /// <summary>
    /// Returns null rather than throwing when the process cannot be started or does not register
    /// within SlaveRegisterTimeout; a started process is killed in that case.
    /// </summary>
    public IChildProcess createProcess(IProcessStartInfo processStartInfo)
    {
      if (processStartInfo == null)
        throw new InvalidUseException("IChildProcessFactory.createProcess: argument 'processStartInfo' should not be null");

      if (processStartInfo.NumberOfArguments < 1)
        throw new InvalidUseException("IChildProcessFactory.createProcess: 'processStartInfo.NumberOfArguments' should be at least 1");

      if (logger.IsDebugEnabled)
        logger.Debug("startProcess('" + processStartInfo.getArgument(0) + "')");

      // ensure that the local master server is up
      startupMaster();

      // generate a unique ID that identifies the slave
      System.Guid guid = Guid.NewGuid();
      string strid = guid.ToString();

      ISlave slave = null;
      Process proc = null;

      // reserve the slave master such that no one else can start a slave simultanateously
      m_Master.m_Lock.Lock();
      try
      {
        // fork a slave process - it is useful to do this within the local slave mutex
        proc = m_ProcessStarter.startNewProcess(processStartInfo, m_Svc.LocalURI, m_strMasterName, strid);

        // form the slave registration if successful
        slave = m_Master.awaitSlaveRegistered(strid, m_Core.getConfig().SlaveRegisterTimeout);  
      }
      catch (Exception e)
      {
        if (logger.IsErrorEnabled)
          logger.Error("unable to start process:", e);
      }
      finally
      {
        m_Master.m_Lock.Unlock();
      }

      // return the child process
      if (slave != null)
      {
        if (logger.IsDebugEnabled)
          logger.Debug("created slave('" + strid + "')");

        return new ChildProcess(m_Core, this, proc, slave, strid);
      }

      // if process error: ensure process is destroyed
      if (proc != null)
      {
        proc.Kill();
        proc.Close();
      }

      if (logger.IsDebugEnabled)
        logger.Debug("could not create slave '" + strid + "'");
      

      return null;
    }

    #endregion IChildProcessFactory

    /// <summary>
    /// The listener is closed before the master is unregistered, so no new slave can reach a master
    /// that is being torn down.
    /// </summary>
    internal void terminate()
    {
      if (logger.IsDebugEnabled)
        logger.Debug("terminate()");

      m_Lock.Lock();
      try
      {
        // destroy the listener
        if (m_Svc != null)
        {
          m_Svc.close();
          m_Svc = null;
        }

        // destroy the master
        if (m_Master != null)
        {
          m_Core.getObjectRegistrar().unregisterObject(m_strMasterName);
          m_Master.deactivate();
          m_Master = null;
        }

        if (m_Core != null)
        {
          m_Core = null;
        }
      }
      finally
      {
        m_Lock.Unlock();
      }
    }

    // start the internal master object and call back pattern
    private void startupMaster()
    {
      if (logger.IsDebugEnabled)
        logger.Debug( "startupMaster()");

      if (m_Master == null)
      {
        m_Lock.Lock();
        try
        {
          if (m_Master == null)
          {
            if (logger.IsDebugEnabled)
              logger.Debug("creating new master");

            // create a new master
            MasterImpl master = new MasterImpl();
            
            // activate the object skeleton in the core with the associated activator
            m_Core.activate(master);

            // register this object in the core with the master
            m_Core.getObjectRegistrar().registerObject(m_strMasterName, master);

            // start the listen service
            m_Svc = m_Core.startListenService("tcp://localhost/");

            if (master == null || m_Svc == null)
            {
              throw new InternalException("unable to create/register master server");
            }

            // The field is assigned last, so other threads never see a master whose listener has
            // not started yet.
            m_Master = master;
          }
        }
        finally
        {
          m_Lock.Unlock();
        }
      }
    }

    internal void onChildProcessClose(ChildProcess childProcess)
    {
      if (logger.IsDebugEnabled)
        logger.Debug("onChildProcessClose( '" + childProcess.Id + "' )");

      m_Master.m_Lock.Lock();
      try
      {
        // tell the slave to abort
        childProcess.Slave.terminate();

        // wait for it to unregister
        m_Master.awaitSlaveUnregistered(childProcess.Id, m_Core.getConfig().SlaveUnregisterTimeout);
      }
      finally
      {
        m_Master.m_Lock.Unlock();
      }
    }
  }
}
