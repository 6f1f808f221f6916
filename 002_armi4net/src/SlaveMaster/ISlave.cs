/*
 * Remote contract exposing terminate plus two generated-version queries.
 */
using System;

namespace armi4net.SlaveMaster
{
	interface ISlave : IObject
	{
		void terminate();
		String generatedVersion();
		bool hasSameVersion();
	}
}
