/*
 * Checks that a ChildProcessFactory built on a running core with a mock process starter returns a
 * process for a start info, and that this process can be closed. Each core comes from
 * createEngine, which records it in a list so TearDown can shut every core down, newest first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using NUnit.Framework;

namespace armi4net.Implementation.Tests
{
	[TestFixture]
	class ChildProcessFactoryTest
	{
		#region logging

		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region consts

		/// <summary>
		/// Used as the invocation timeout of every core this fixture creates.
		/// </summary>
		private const int invocationTimeout = 100;
    
		#endregion

		#region variables

		/// <summary>
		/// Keep track of all created Core instances so that
		/// they can all be shutdown after each test.
		/// </summary>
		private LinkedList<Implementation.Core> m_arrayCore;

    #endregion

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
      // The core gets the current process environment, which it keeps for run.
      Core coreTemp = new Core( resourceResolver, cfg, System.Environment.GetEnvironmentVariables() );
      m_arrayCore.AddLast( coreTemp );
      return coreTemp;
    }

		#region test fixture specific

    [SetUp]
		protected void SetUp()
		{
			if ( logger.IsInfoEnabled ) logger.Info("SetUp");
      this.m_arrayCore = new LinkedList<Implementation.Core>();
		}

    [TearDown]
		protected void TearDown()
		{
			if ( logger.IsInfoEnabled ) logger.Info("TearDown");
			// Shuts the cores down in reverse order of creation and empties the list before
			// dropping it.
			while (this.m_arrayCore.Count > 0)
			{
				this.m_arrayCore.Last.Value.shutdown();
        this.m_arrayCore.RemoveLast();
			}
      this.m_arrayCore = null;
		}
		#endregion

    [Test]
    public void testCreateChildProcess()
    {
        Core core = this.createEngine( );
        MockProcessStarter mockProcessStarter = new MockProcessStarter();
        // A separate factory with its own name and the mock starter, alongside the one the core
        // creates for itself.
        ChildProcessFactory factory = new ChildProcessFactory( core, "SuppaTest", mockProcessStarter );
        MockChildProcessStartInfo childProcessStartInfo = new MockChildProcessStartInfo( );
        // The argument only goes into the mock start info; what is started depends on the mock
        // starter.
        childProcessStartInfo.arguments.Add( "explorer.exe" );
        try 
        {
          IChildProcess process = factory.createProcess( childProcessStartInfo );
          Assert.IsNotNull( process );
          process.close();
        }
        catch (TimeOutException toe)
			  {
				  // A timeout is turned into a test failure with its own message instead of a test
				  // error.
				  if (logger.IsWarnEnabled) logger.Warn("testCreateChildProcess", toe);
				  Assert.Fail("unexpected timeout occured");
			  }
    }
	}
}
