using System.Collections.Specialized;
using System.Diagnostics;

namespace armi4net.Implementation {

  /// <summary>
  /// Spawn a new process a specified by an <code>IProcessStartInfo</code>,
  /// passing the PDT environment to the process.
  /// @see IProcessStartInfo
  /// </summary>
  internal class ProcessStarter {

      /// <summary>classname for logging purposes</summary>
      private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      internal ProcessStarter() {
      }

    /// <summary> Spawn a process, passing the PDT environment to the process.</summary>
    /// <param name="processStartInfo">Info specifying which process to start.</param>
    /// <param name="strMasterURI">URI of the master spawning the process.</param>
    /// <param name="strMasterName">Name of the master spawning the process.</param>
    /// <param name="strProcessId">PDT-specific process id id of the remote process. </param>
    /// <returns>The Process.</returns>
    virtual internal Process startNewProcess(IProcessStartInfo processStartInfo, string strMasterURI, string strMasterName, string strProcessId) {
        if (logger.IsDebugEnabled) {
            logger.Debug("startNewProcess()");
        }

      ProcessStartInfo info = new ProcessStartInfo();
      // Argument 0 is the executable; the rest are joined with single spaces and are not quoted,
      // so an argument containing spaces splits into several.
      info.FileName = processStartInfo.getArgument(0);
      info.Arguments = "";
      for (int i = 1; i < processStartInfo.NumberOfArguments; i++) {
        info.Arguments += processStartInfo.getArgument(i);
        if (i + 1 < processStartInfo.NumberOfArguments) {
          info.Arguments += " ";
        }
      }

      // set environment variables
      StringDictionary env = info.EnvironmentVariables;
      if (!processStartInfo.MergeEnvironment) {
        // Without merging, the child starts from an empty environment and gets only the listed
        // variables plus the three PDT ones.
        env.Clear();
      }
      for (int i = 0; i < processStartInfo.NumberOfEnvVars; i++) {
        string strKey = processStartInfo.getEnvVarsKey(i);
        string strVal = processStartInfo.getEnvVarsVal(i);
        switch (processStartInfo.getEnvVarsMode(i)) {
          case EnvMode.Prepend: {
            // Prepend and Append insert no separator; a missing variable concatenates as empty, so
            // the result equals strVal.
            env[strKey] = strVal + env[strKey];
            break;
          }
          case EnvMode.Set: {
            env[strKey] = strVal;
            break;
          }
          case EnvMode.Append: {
            env[strKey] = env[strKey] + strVal;
            break;
          }
        }
      }
      // The PDT variables are set last, so they override any entry of the same name from the start
      // info.
      env["PDT_MASTER_URI"] = strMasterURI;
      env["PDT_MASTER_NAME"] = strMasterName;
      env["PDT_PROCID"] = strProcessId;

      // UseShellExecute must be false for EnvironmentVariables to be applied to the child.
      info.UseShellExecute = false;
      
      return Process.Start(info);
    }
  }
}
