//for JSON
using Newtonsoft.Json.Linq;

namespace armi4net.Implementation
{
    /// <summary>
    /// This class contains configuration settings
    /// </summary>
    internal class Config : IConfig
    {
        // invocation timeout in ms
        int m_InvocationTimeout;

        // connect timeout in ms, -1 == infinite
        int m_ConnectTimeout;

        // number of dispatcher threads
        int m_DispatcherThreads;

        // size of forward buffer in byte
        int m_ForwardBufferSize;

        // socket buffer size in byte
        int m_SocketBufferSize;

        // timeout for slave register in ms
        int m_SlaveRegisterTimeout;

        // timeout for slave unregister in ms
        int m_SlaveUnregisterTimeout;

        // delay between heartbeats, if delay < 1 no heartbeat
        int m_HeartbeatPollDelay;

        // timeout for heartbeat invocation
        int m_HeartbeatInvokeTimeout;

        // whether JSON connection factory is allowed
        bool m_JSONAllowed;

        // whether binary connection factory is allowed
        bool m_BinaryAllowed;

        // wheter tcp channel factory is allowed
        bool m_TCPAllowed;

        // whether ssl channel factory is allowed
        bool m_SSLAllowed;

        // buffer size for binary packet buffers
        int m_BinaryPacketBufferSize;

        /// <summary>
        /// All values below are the defaults used when load() is never called or a key is absent
        /// from the JSON; timeouts are in ms and sizes in bytes.
        /// </summary>
        internal Config()
        {
            m_InvocationTimeout = 5000; // ms
            m_ConnectTimeout = 15000; // ms
            m_DispatcherThreads = 3; // number of threads
            // 1048576 = 1024 * 1024 bytes, so 1 MB.
            m_ForwardBufferSize = 1048576; // 1MB
            // 262144 = 256 * 1024 bytes.
            m_SocketBufferSize = 262144; // 256KB
            m_SlaveRegisterTimeout = 30000; // 30s
            m_SlaveUnregisterTimeout = 5000; // 5s
            // A value below 1 switches the heartbeat off entirely, as the field comment states, so
            // 0 is not a zero-delay poll.
            m_HeartbeatPollDelay = 30000; // 30s
            m_HeartbeatInvokeTimeout = 1000; // 1s

            m_JSONAllowed = true;
            m_BinaryAllowed = true;
            m_TCPAllowed = true;
            m_SSLAllowed = true;
            m_BinaryPacketBufferSize = 16384; // 16KB
        }

        #region IConfig Member

        /// <summary>
        /// Implemented explicitly, so SocketBufferSize and ConnectTimeout can only be reached
        /// through an IConfig reference, not through a Config variable.
        /// </summary>
        int IConfig.SocketBufferSize
        {
            get { return m_SocketBufferSize; }
            set { m_SocketBufferSize = value; }
        }
        int IConfig.ConnectTimeout
        {
            get { return m_ConnectTimeout; }
            set { m_ConnectTimeout = value; }
        }

        public int InvocationTimeout
        {
            get { return m_InvocationTimeout; }
            set { m_InvocationTimeout = value; }
        }

        public int DispatcherThreads
        {
            get { return m_DispatcherThreads; }
            set { m_DispatcherThreads = value; }
        }

        public int ForwardBufferSize
        {
            get { return m_ForwardBufferSize; }
            set { m_ForwardBufferSize = value; }
        }

        public int SlaveRegisterTimeout
        {
            get { return m_SlaveRegisterTimeout; }
            set { m_SlaveRegisterTimeout = value; }
        }

        public int SlaveUnregisterTimeout
        {
            get { return m_SlaveUnregisterTimeout; }
            set { m_SlaveUnregisterTimeout = value; }
        }

        public int HeartbeatPollDelay
        {
            get { return m_HeartbeatPollDelay; }
            set { m_HeartbeatPollDelay = value; }
        }

        public int HeartbeatInvokeTimeout
        {
            get { return m_HeartbeatInvokeTimeout; }
            set { m_HeartbeatInvokeTimeout = value; }
        }

        public bool JSONAllowed
        {
            get { return m_JSONAllowed; }
            set { m_JSONAllowed = value; }
        }

        public bool BinaryAllowed
        {
            get { return m_BinaryAllowed; }
            set { m_BinaryAllowed = value; }
        }

        public bool TCPAllowed
        {
            get { return m_TCPAllowed; }
            set { m_TCPAllowed = value; }
        }

        public bool SSLAllowed
        {
            get { return m_SSLAllowed; }
            set { m_SSLAllowed = value; }
        }

        public int BinaryPacketBufferSize
        {
            get { return m_BinaryPacketBufferSize; }
            set { m_BinaryPacketBufferSize = value; }
        }

        /// <summary>
        /// Writes every setting under the same key names load() reads, so the output of store() can
        /// be fed straight back into load() unchanged.
        /// </summary>
        public string store()
        {
            // output JSON object
            JObject output = new JObject(
                new JProperty("InvocationTimeout", m_InvocationTimeout),
                new JProperty("ConnectTimeout", m_ConnectTimeout),
                new JProperty("DispatcherThreads", m_DispatcherThreads),
                new JProperty("ForwardBufferSize", m_ForwardBufferSize),
                new JProperty("SocketBufferSize", m_SocketBufferSize),
                new JProperty("SlaveRegisterTimeout", m_SlaveRegisterTimeout),
                new JProperty("SlaveUnregisterTimeout", m_SlaveUnregisterTimeout),
                new JProperty("HeartbeatPollDelay", m_HeartbeatPollDelay),
                new JProperty("HeartbeatInvokeTimeout", m_HeartbeatInvokeTimeout),
                new JProperty("JSONAllowed", m_JSONAllowed),
                new JProperty("BinaryAllowed", m_BinaryAllowed),
                new JProperty("TCPAllowed", m_TCPAllowed),
                new JProperty("SSLAllowed", m_SSLAllowed),
                new JProperty("BinaryPacketBufferSize", m_BinaryPacketBufferSize)
            );
            return output.ToString();
        }

        // helper function which checks whether a JObject has a property with the given name and returns the property
        // value. If the property does not exist, it returns the default value.
        internal static T getValue<T>(JObject config, string fieldName, T defaultValue)
        {
            // A missing key keeps the current value; a key that is present but holds a value not
            // convertible to T makes Value<T> throw instead of falling back.
            if (config.Property(fieldName) == null)
            {
                return defaultValue;
            }
            return config.Value<T>(fieldName);
        }

        /// <summary>
        /// Keys absent from the text keep whatever value the field already has, so loading a
        /// partial JSON object only overrides the settings it names.
        /// </summary>
        public void load(string textConfig)
        {
            // if string is empty, then keep default configuration
            if (textConfig == null || textConfig.Length == 0)
                return;

            // Malformed JSON makes JObject.Parse throw before any field is assigned, so a parse
            // failure leaves the configuration unchanged.
            JObject input = JObject.Parse(textConfig);
            
            // A type mismatch here or below throws partway through, leaving the fields above it
            // already updated and the rest untouched.
            m_InvocationTimeout = getValue<int>(input, "InvocationTimeout", m_InvocationTimeout);
            m_ConnectTimeout = getValue<int>(input, "ConnectTimeout", m_ConnectTimeout);
            m_DispatcherThreads = getValue<int>(input, "DispatcherThreads", m_DispatcherThreads);
            m_ForwardBufferSize = getValue<int>(input, "ForwardBufferSize", m_ForwardBufferSize);
            m_SocketBufferSize = getValue<int>(input, "SocketBufferSize", m_SocketBufferSize);
            m_SlaveRegisterTimeout = getValue<int>(input, "SlaveRegisterTimeout", m_SlaveRegisterTimeout);
            m_SlaveUnregisterTimeout = getValue<int>(input, "SlaveUnregisterTimeout", m_SlaveUnregisterTimeout);
            m_HeartbeatPollDelay = getValue<int>(input, "HeartbeatPollDelay", m_HeartbeatPollDelay);
            m_HeartbeatInvokeTimeout = getValue<int>(input, "HeartbeatInvokeTimeout", m_HeartbeatInvokeTimeout);
            m_JSONAllowed = getValue<bool>(input, "JSONAllowed", m_JSONAllowed);
            m_BinaryAllowed = getValue<bool>(input, "BinaryAllowed", m_BinaryAllowed);
            m_TCPAllowed = getValue<bool>(input, "TCPAllowed", m_TCPAllowed);
            m_SSLAllowed = getValue<bool>(input, "SSLAllowed", m_SSLAllowed);
            m_BinaryPacketBufferSize = getValue<int>(input, "BinaryPacketBufferSize", m_BinaryPacketBufferSize);
        }
        #endregion
    }
}
