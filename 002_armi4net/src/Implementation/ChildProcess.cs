/*
 * Handle for a started slave process. It holds the OS process, the slave stub and the slave's id,
 * and it lazily resolves the remote object register from the URI of the connection behind the
 * slave stub. close hands itself to the factory, which tells the slave to terminate and waits for
 * it to unregister; close then drops the cached register and releases the Process handle.
 */
using log4net;
using System.Reflection;
using System.Diagnostics;

namespace armi4net.Implementation
{
  class ChildProcess : IChildProcess
  {
    //
    private ICore m_Core;

    //
    private ChildProcessFactory m_Factory;

    private Process m_osProcess;

    //
    private armi4net.SlaveMaster.ISlave m_Slave;

    //
    private string m_strSlaveId;

    //
    private IObjectRegister m_ObjectRegister;

    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ChildProcess(ICore core, ChildProcessFactory factory, Process osProcess, armi4net.SlaveMaster.ISlave slave, string strSlaveId)
    {
      m_Core = core;
      m_Factory = factory;
      m_osProcess = osProcess;
      m_Slave = slave;
      m_strSlaveId = strSlaveId;
    }

    #region IChildProcess

    public IObjectRegister ObjectRegister
    {
      get
      {
        // Resolved on first access and cached until close; the cast requires m_Slave to be a
        // SlaveStub.
        if (m_ObjectRegister == null)
        {
          IConnection connection = ((armi4net.SlaveMaster.SlaveStub)m_Slave).getRemoteObject().getConnection();
          m_ObjectRegister = m_Core.getRemoteObjectRegister(connection.RemoteURI.ToString());
        }

        return m_ObjectRegister;
      }
    }

    public void close()
    {
      if (logger.IsDebugEnabled)
        logger.Debug("close");

      m_Factory.onChildProcessClose(this);
      m_ObjectRegister = null;

      // Process.Close releases the handle without killing the process; the slave is expected to
      // have exited after terminate.
      m_osProcess.Close();
    }

    #endregion IChildProcess

    internal string Id
    {
      get { return m_strSlaveId; }
    }

    internal armi4net.SlaveMaster.ISlave Slave
    {
      get { return m_Slave; }
    }
  }
}
