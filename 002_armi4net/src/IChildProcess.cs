/*
 * Handle to a child process that offers its IObjectRegister and a close call.
 */
namespace armi4net

{
	public interface IChildProcess
	{
		IObjectRegister ObjectRegister { get; }

		void close();
	}
}
