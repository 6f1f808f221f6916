/*
 * Declares a remote-object contract with a hello call taking a name, plus two version queries.
 */
using System;

namespace armi4net.HelloWorld
{
	interface IHelloClient : IObject
	{
		void hello(String name);
		String generatedVersion();
		bool hasSameVersion();
	}
}
