using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests
{
	/// <summary>
	/// Runs once before the fixtures in this namespace.
	/// </summary>
	[SetUpFixtureAttribute]
	class LoggingSetUp
	{
		[SetUpAttribute()]
		public void setUpLogging()
		{
		}
	}
}
