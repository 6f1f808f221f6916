/*
 * Answers hello and yell with the fixed string given to the constructor and keeps the last name
 * received; yell sends that string back through the client's hello instead of returning it.
 */
using System;
using armi4net.HelloWorld;

namespace armi4net.Implementation.Tests
{
	class HelloServerImpl : HelloServerSkeleton
	{

		internal string m_strRetVal;
		internal string m_strInput;

		internal HelloServerImpl(String strRetVal)
		{
			m_strRetVal = strRetVal;
		}

		//IHelloServer:

		public override string hello(string name)
		{
			m_strInput = name;
			return m_strRetVal;
		}

		public override void yell(string name, IHelloClient client)
		{
			m_strInput = name;
			client.hello(m_strRetVal);
		}
	}
}
