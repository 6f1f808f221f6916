/*
 * Serves as an IProcessStartInfo whose arguments and environment entries are read back by index
 * from lists. The three env-variable lists are parallel: entry i of the key, value and mode lists
 * belong together, so getEnvVarsKey, getEnvVarsVal and getEnvVarsMode take the same index. An
 * index outside 0 to NumberOfEnvVars - 1 makes the List indexer throw ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;

namespace armi4net.Implementation.Tests
{
	class MockChildProcessStartInfo : IProcessStartInfo
	{

		// To record the result of addCmdArgument.
		internal List<String> arguments;
		// To record the result of addEnvVariable.
		private List<String> envVarKey;
		private List<String> envVarValue;
		private List<EnvMode> envVarMode;
		private bool mergeEnvironment;

		internal MockChildProcessStartInfo()
		{
			arguments = new List<String>();
			envVarKey = new List<String>();
			envVarValue = new List<String>();
			envVarMode = new List<EnvMode>();
			mergeEnvironment = true;
		}

		private void addEnvVar(EnvMode mod, String key, String val)
		{

			envVarKey.Add(key);
			envVarValue.Add(val);
			envVarMode.Add(mod);
		}

		public int NumberOfArguments
		{ 
			get {return arguments.Count; }
		}

		public String getArgument(int index)
		{
			return arguments[index];
		}

		// access to hidden attributes

		public bool MergeEnvironment
		{
			get {return mergeEnvironment; }
		}

		public int NumberOfEnvVars
		{
			get { return envVarKey.Count; }
		}

		public String getEnvVarsKey(int argNo)
		{
			return envVarKey[argNo];
		}

		public String getEnvVarsVal(int argNo)
		{
			return envVarValue[argNo];
		}

		public EnvMode getEnvVarsMode(int argNo)
		{
			return envVarMode[argNo];
		}
	}
}
