/*
 * Creates an IChildProcess from the arguments and environment described by an IProcessStartInfo.
 */
namespace armi4net

{
	public interface IChildProcessFactory
	{
		IChildProcess createProcess(IProcessStartInfo processStartInfo);
	}
}
