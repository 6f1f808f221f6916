/*
 * Declares a contract whose hello returns a string and whose yell takes a name and an
 * IHelloClient.
 */
using System;

namespace armi4net.HelloWorld
{
	interface IHelloServer : IObject
	{
		String hello(String name);
		void yell(String name, IHelloClient client);
		String generatedVersion();
		bool hasSameVersion();
	}
}
