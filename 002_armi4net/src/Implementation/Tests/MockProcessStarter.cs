/*
 * Replaces process launching with MockProcess. startNewProcess copies the current environment
 * variables and adds the master URI, master name and process id under PDT_MASTER_URI,
 * PDT_MASTER_NAME and PDT_PROCID. It then starts a MockProcess thread that runs an ICore with that
 * environment, and returns it without starting any system process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;

namespace armi4net.Implementation.Tests
{
	class MockProcessStarter : ProcessStarter
	{
		private static readonly log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// constructor

		internal MockProcessStarter() :base()
		{
		}

		//ProcessStarter:

		internal override System.Diagnostics.Process startNewProcess(IProcessStartInfo processStartInfo,
																		String strMasterURI,
																		String strMasterName,
																		String strProcessId)
		{
			Dictionary<string, string> childEnv = new Dictionary<string, string>();
			foreach (DictionaryEntry de in Environment.GetEnvironmentVariables ())
				childEnv.Add ((string)de.Key, (string)de.Value);
			// Dictionary.Add throws ArgumentException if the parent environment already holds one
			// of these keys.
			childEnv.Add("PDT_MASTER_URI", strMasterURI);
			childEnv.Add("PDT_MASTER_NAME", strMasterName);
			childEnv.Add("PDT_PROCID", strProcessId);

			MockProcess proc = new MockProcess(childEnv);
			proc.startProcessing();

			return (proc);
		}
	}
}
