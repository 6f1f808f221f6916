/*
 * Settable integer timeouts, thread counts and buffer sizes, and boolean switches for the JSON and
 * binary encodings and the TCP and SSL transports. store turns the settings into a string and load
 * takes such a string back in.
 */
namespace armi4net

{
	public interface IConfig
	{
		int InvocationTimeout { get; set; }
		int ConnectTimeout { get; set; }

		int DispatcherThreads { get; set; }
		int ForwardBufferSize { get; set; }
		int SocketBufferSize { get; set; }
		int SlaveRegisterTimeout { get; set; }
		int SlaveUnregisterTimeout { get; set; }
		int HeartbeatPollDelay { get; set; }
		int HeartbeatInvokeTimeout { get; set; }

		bool JSONAllowed { get; set; }
		bool BinaryAllowed { get; set; }
		bool TCPAllowed { get; set; }
		bool SSLAllowed { get; set; }
		int BinaryPacketBufferSize { get; set; }

		string store();

		void load(string textConfig);
	}
}
