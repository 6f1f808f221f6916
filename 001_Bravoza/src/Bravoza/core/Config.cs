/*
 * Holds connection, buffering and logging settings with defaults, validating the numeric ones in
 * their setters and throwing BravozaInvalidUseException on a bad value. Buffer and transmit sizes
 * are checked against each other, so they must be changed in an order that keeps transmit size at
 * most buffer size. clone copies the settings through the same setters, and HostFolderWasSet
 * records whether a host folder was ever given explicitly.
 */
using System;

namespace Bravoza.core
{
	sealed internal class Config : IConfig
	{
		/// <summary>
		/// Becomes true on the first non-null HostFolder assignment and nothing in this class
		/// resets it.
		/// </summary>
		private bool m_HostFolderWasSet = false;
		private int m_Timeout = 10;
		/// <summary>
		/// Defaults of 32 MiB buffer and 1 MiB transmit satisfy the transmit-not-above-buffer rule
		/// from the start.
		/// </summary>
		private int m_MaxBufferSize = 32 * 1024 * 1024;
		private int m_MaxFlush = 128;
		private int m_MaxTransmitSize = 1024 * 1024; // 1 Meg
		private String m_CommunicationConfig = "{}"; 
		private String m_BravozaCommandLine = "";
		private bool m_InitLogger = true;
		private String m_LogFileName = "";
		private String m_LogConfigFileName = "";
		private String m_HostLogConfigFileName = "";
		private String m_HostFolder = ".";
		private int m_ConnectTimeout = 30;
		private bool m_WaitForProcedureCancel = true;
		private String m_HostCommandLine = "";

		internal Config ()
		{
		}

		public Int32 Timeout
		{
			get
			{
				return m_Timeout;
			}
			set
			{
				// Zero and negative values are refused; the message treats the value as seconds.
				if (value < 1)
				{
					throw new BravozaInvalidUseException("Timeout must at least be 1 second.");
				}
				m_Timeout = value;
			}
		}

		public Int32 MaxBufferSize
		{
			get
			{
				return m_MaxBufferSize;
			}
			set
			{
				// Compared against the current transmit size first, e.g. with the default 1 MiB
				// transmit a 512 KiB buffer is refused; to shrink both, lower MaxTransmitSize
				// first.
				if (value < m_MaxTransmitSize)
				{
					throw new BravozaInvalidUseException(String.Format("Buffer size must be at least equal to max transmit size (currently {0} bytes).",m_MaxTransmitSize));
				}
				int minBufferSize = 5 * 1024; // 5K
				if (value < minBufferSize)
				{
					throw new BravozaInvalidUseException(String.Format("Buffer size must be at least {0} bytes.",minBufferSize));
				}
				m_MaxBufferSize = value;
			}
		}	
	
		public Int32 MaxFlush
		{
			get
			{
				return m_MaxFlush;
			}
			set 
			{
                if (value <= 0)
				{
					throw new BravozaInvalidUseException("Maximum number of flushes in background must be positive.");
				}
				m_MaxFlush = value;
			}
		}

		public Int32 MaxTransmitSize
		{
			get
			{
				return m_MaxTransmitSize;
			}
			set
			{
				// The mirror check: to grow both beyond the current buffer size, raise
				// MaxBufferSize first. Values below 5 KiB are refused either way.
				if (value > m_MaxBufferSize)
				{
					throw new BravozaInvalidUseException(String.Format("Max transmit size cannot be bigger than the max buffersize(currently {0} byes).",m_MaxBufferSize));
				}
				int minTransmitSize = 5 * 1024; // 5K
				if (value < minTransmitSize)
				{
					throw new BravozaInvalidUseException(String.Format("Transmit size must be at least {0} bytes.",minTransmitSize));
				}
				m_MaxTransmitSize = value;
			}
		}
	    
		public String CommunicationConfig
		{
			get
			{
				return m_CommunicationConfig;
			}
			set
			{
				m_CommunicationConfig = value;
			}
		}

		public String BravozaCommandLine
		{
			get
			{
				return m_BravozaCommandLine;
			}
			set
			{
				m_BravozaCommandLine = value;
			}
		}

		public bool InitLogger
		{
			get
			{
				return m_InitLogger;
			}
			set
			{
				m_InitLogger = value;
			}
		}
		
		public String LogFileName
		{
			get
			{
				return m_LogFileName;
			}
			set
			{
				m_LogFileName = value;
			}
		}
		
		public String LogConfigFileName
		{
			get
			{
				return m_LogConfigFileName;
			}
			set
			{
				m_LogConfigFileName = value;
			}
		}

		public String HostLogConfigFileName
		{
			get
			{
				return m_HostLogConfigFileName;
			}
			set
			{
				m_HostLogConfigFileName = value;
			}
		}
	    
		public String HostCommandLine
		{
			get
			{
				return m_HostCommandLine;
			}
			set
			{
				m_HostCommandLine = value;
			}
		}

		public bool WaitForProcedureCancel
		{
			get
			{
				return m_WaitForProcedureCancel;
			}
			set
			{
				m_WaitForProcedureCancel = value;
			}
		}

		public String HostFolder
		{
			get
			{
				return m_HostFolder;
			}
			set
			{
				// A null assignment is ignored, leaving both the folder and the was-set flag
				// unchanged.
				if (value != null)
				{
					m_HostFolderWasSet = true;
					m_HostFolder = value;
				}	
			}
		}

		public bool HostFolderWasSet
		{
			get
			{
				return m_HostFolderWasSet;
			}
		}

		public Int32 ConnectTimeout
		{
			get
			{
				return m_ConnectTimeout;
			}
			set
			{
				if (value <= 0)
				{
					throw new BravozaInvalidUseException("ConnectTimeout must be positive.");
				}
				m_ConnectTimeout = value;
			}
		}

        public IConfig clone()
        {
            Config result = new Config();
            // Transmit size is set before buffer size so the buffer check sees the copied transmit
            // size rather than the 1 MiB default.
            result.Timeout = m_Timeout;
            result.MaxTransmitSize = m_MaxTransmitSize;
            result.MaxBufferSize = m_MaxBufferSize;
            // MaxFlush goes straight to the field, skipping the positive check its setter makes;
            // the source value already passed it.
            result.m_MaxFlush = m_MaxFlush;
            result.CommunicationConfig = m_CommunicationConfig;
            result.BravozaCommandLine = m_BravozaCommandLine;
            result.InitLogger = m_InitLogger;
            result.LogFileName = m_LogFileName;
            result.LogConfigFileName = m_LogConfigFileName;
            result.HostLogConfigFileName = m_HostLogConfigFileName;
            // Copied only when set explicitly, so the clone's HostFolderWasSet matches the
            // source's.
            if (m_HostFolderWasSet)
            {
                result.HostFolder = m_HostFolder;
            }
            result.ConnectTimeout = m_ConnectTimeout;
			result.HostCommandLine = HostCommandLine;
			result.WaitForProcedureCancel = WaitForProcedureCancel;
            return result;
        }

        /// <summary>
        /// Multiline, brace-delimited dump for logging, listing a subset of the settings.
        /// </summary>
        public override string ToString()
        {
            return String.Format
            ("{{\n\tTimeout:{0}\n\tm_MaxBufferSize:{1}\n\tMaxFlush:{2}\n\tCommunicationConfig:{3}\n\tBravozaCommandLine:{4}\n\tLogFileName:{5}\n\tm_LogConfigFileName:{6}\n\tm_HostLogConfigFileName:{7}\n\tm_HostFolder:{8}\n\tm_ConnectTimeout:{9}}}",
              m_Timeout, m_MaxBufferSize, m_MaxFlush, m_CommunicationConfig, m_BravozaCommandLine, m_LogFileName, m_LogConfigFileName,  m_HostLogConfigFileName, m_HostFolder, m_ConnectTimeout);
        }
    }
}
