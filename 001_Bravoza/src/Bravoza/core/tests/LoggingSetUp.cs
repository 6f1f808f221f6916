/*
 * Declares an NUnit setup fixture whose one-time logging setup method is empty.
 */
using NUnit.Framework;
using log4net;

namespace Bravoza.core.tests
{
	[SetUpFixtureAttribute]
	public class LoggingSetUp
	{
		[OneTimeSetUp]
		public void setUpLogging()
		{
		}
	}
}
