/*
 * Process arguments and environment variables, each read by index; every variable has a key, a
 * value and an EnvMode.
 */
namespace armi4net

{
	public enum EnvMode
	{
		Prepend,
		Set,
		Append
	}

	public interface IProcessStartInfo
	{
		int NumberOfArguments { get; }

		string getArgument(int index);

		bool MergeEnvironment { get; }

		int NumberOfEnvVars { get; }

		string getEnvVarsKey(int argNo);

		string getEnvVarsVal(int argNo);

		EnvMode getEnvVarsMode(int argNo);
	}
}
