/*
 * Describes how to launch the host process: its command-line arguments and one environment change
 * that prepends the engine's Bin folder to PATH. The constructor only stores folder names and
 * options from the configuration. prepareAndValidate checks the engine folder, its Bin folder and
 * the engine library, finds the host executable in the host folder or, when none was configured,
 * under BRAVOZA_SDK_HOME, and builds the argument list. The interface members read that state, so
 * prepareAndValidate must run first; until then there are no arguments and the PATH value is null.
 */
namespace Bravoza.core
{
    using System.IO;
    using System;
    using System.Collections.Generic;
    using log4net;
    using System.Reflection;
    using armi4net;


    /// <summary>
    /// Class to start the host process
    /// </summary>
    internal class HostProcessStartInfo : IProcessStartInfo
    {
        /// <summary>
        /// Reads config members directly, so a null config throws NullReferenceException; a null
        /// engine or host folder defaults to ".", the current directory.
        /// </summary>
        internal HostProcessStartInfo(string strBravozaFolder, Bravoza.IConfig config)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.Debug("ctor");
            }

            m_strBravozaFolder = ( strBravozaFolder == null) ? "." : strBravozaFolder;
            m_Config = config;
            m_strHostFolder = (config.HostFolder == null) ? "." : config.HostFolder;
            m_strHostLogFile = config.HostLogConfigFileName;
            m_strHostCml = config.HostCommandLine;
            m_listArguments = new List<string>();
        }

        public bool MergeEnvironment
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.Debug("MergeEnvironment");
                }

                return true;
            }
        }

        public int NumberOfArguments
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.Debug("NumberOfArguments");
                }

                return m_listArguments.Count;
            }
        }

        /// <summary>
        /// Fixed at 1, matching the getEnvVars methods below, where only index 0 (PATH) has a key
        /// and a value.
        /// </summary>
        public int NumberOfEnvVars
        {
            get
            {
                if (tracer.IsDebugEnabled)
                {
                    tracer.Debug("NumberOfEnvVars");
                }

                return 1;
            }
        }

        /// <summary>
        /// Index 0 is the host executable's path, followed by the options added in
        /// prepareAndValidate; an index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public string getArgument(int argNo)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("getArgument({0})", argNo);
            }

            return m_listArguments[argNo];
        }

        public string getEnvVarsKey(int argNo)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("getEnvVarsKey({0})", argNo);
            }

            // Only index 0 is defined; any other index returns null.
            return ((argNo == 0) ? "PATH" : null);
        }

        public EnvMode getEnvVarsMode(int argNo)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("getEnvVarsMode({0})", argNo);
            }

            // PATH is prepended to, not replaced, so the Bin folder is searched before the
            // inherited entries; other indexes report Set alongside a null key.
            return ((argNo == 0) ? EnvMode.Prepend : EnvMode.Set);
        }

        public string getEnvVarsVal(int argNo)
        {
            if (tracer.IsDebugEnabled)
            {
                tracer.DebugFormat("getEnvVarsVal({0})", argNo);
            }

            // m_strSearchPathAppend is set by prepareAndValidate and is null until then.
            return ((argNo == 0) ? m_strSearchPathAppend : null);
        }

        internal string getHostName()
        {
            // On Windows this gives "renrora_a3host.exe", elsewhere "renrora_a3host".
            return BaseHostExeName + (OperatingSystem.IsWindows() ? ".exe" : "");
        }

        /// <summary>
        /// Prepare file system and validate file system existance
        /// </summary>
        internal void prepareAndValidate()
        {
            // FileInfo.Directory is the folder containing the given path, so this test checks the
            // parent of the engine folder, and the Bin test below checks the engine folder itself.
            FileInfo bravozaFolder = new FileInfo(m_strBravozaFolder);
            if (!bravozaFolder.Directory.Exists)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Unable to access BRAVOZA folder '" + bravozaFolder + "'.");
                }

                throw new System.Exception("Unable to access BRAVOZA folder '" + bravozaFolder + "'.");
            }

            FileInfo bravozaBinFolder = new FileInfo(Path.Combine(bravozaFolder.ToString(), "Bin"));
            if (!bravozaBinFolder.Directory.Exists)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Unable to access BRAVOZA bin folder '" + bravozaBinFolder + "'.");
                }

                throw new System.Exception("Unable to access BRAVOZA bin folder '" + bravozaBinFolder + "'.");
            }

            // The trailing separator parts the Bin folder from the existing PATH it is prepended to.
            m_strSearchPathAppend = bravozaBinFolder.ToString() + Path.PathSeparator;
            // The engine library must lie directly in Bin and is checked as a file.
            FileInfo bravozaBinDll = new FileInfo(Path.Combine(bravozaBinFolder.ToString(), EngineLibraryFile));
            if (!bravozaBinDll.Exists)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Unable to access BRAVOZA dll '" + bravozaBinDll + "'.");
                }

                throw new System.Exception("Unable to access BRAVOZA dll '" + bravozaBinDll + "'.");
            }

            string strHostName  = this.getHostName();
            // The first place tried is the host folder, which defaults to ".".
            m_strHostSrvExe = new FileInfo(Path.Combine(m_strHostFolder, strHostName));
            if (!m_strHostSrvExe.Exists)
            {
                FileInfo localHostPath = m_strHostSrvExe;

                // The fallback reads HostFolderWasSet, which only the concrete Config class
                // exposes; any other IConfig implementation fails here.
                if (!(m_Config is Config))
                {
                    throw new System.Exception("Could not handle the configuration.");
                }

                // BRAVOZA_SDK_HOME is tried only when no host folder was configured; an explicitly
                // set folder without the executable goes straight to the error below.
                if (!((Config)m_Config).HostFolderWasSet)
                {
                    // Search it in the environment...
                    String renroRaHome = (String)System.Environment.GetEnvironmentVariables()["BRAVOZA_SDK_HOME"];
                    if (renroRaHome == null)
                    {
                        if (logger.IsWarnEnabled)
                        {
                            logger.Warn("BRAVOZA_SDK_HOME environment variable is not set.");
                        }

                        // Each failing fallback reports localHostPath, the first path tried,
                        // rather than the SDK location.
                        throw new System.Exception(localHostPath + " not found.");
                    }
                    else
                    {
                        FileInfo sdkHomePath = new FileInfo(renroRaHome);
                        if (!sdkHomePath.Directory.Exists)
                        {
                            if (logger.IsWarnEnabled)
                            {
                                logger.Warn(renroRaHome + " (BRAVOZA_SDK_HOME) does not exist.");
                            }

                            throw new System.Exception(localHostPath + " not found.");
                        }
                        else
                        {
                          // The host program lies in cpp/bin under the home folder.
                          m_strHostSrvExe = new FileInfo(Path.Combine(sdkHomePath.ToString(),
                              "cpp", "bin", strHostName));

                          if (!m_strHostSrvExe.Exists)
                            {
                              if (logger.IsWarnEnabled)
                              {
                                    logger.Warn(m_strHostSrvExe.ToString() + " does not exist.");
                              }

                            throw new System.Exception(localHostPath + " not found.");
                            }
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error(m_strHostSrvExe.ToString() + " does not exist");
                    }
                    throw new System.Exception(m_strHostSrvExe + " not found");
                }
            }

            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("using a3host '{0}'", m_strHostSrvExe);
            }

            // The argument list starts with the executable path and "--service"; the log and extra
            // options follow in that order.
            m_listArguments.Add(m_strHostSrvExe.ToString());
            m_listArguments.Add("--service");
            if ((m_strHostLogFile != null) && (m_strHostLogFile.Length > 0))
            {
                // FullName resolves a relative name against the current working directory, and
                // that absolute path is what follows --logcfg.
                FileInfo hostLogfile = new FileInfo((new FileInfo(m_strHostLogFile)).FullName);
                if (!hostLogfile.Exists)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("Unable to access host log config file '" + hostLogfile + "'.");
                    }

                    throw new System.Exception("Unable to access host log config file '" + hostLogfile + "'.");
                }

                m_strHostLogFile = hostLogfile.ToString();
                m_listArguments.Add("--logcfg");
                m_listArguments.Add(m_strHostLogFile.ToString());
            }

            if ((m_strHostCml != null) && (m_strHostCml.Length > 0))
            {
                // Splits on single spaces: "-a  -b" with two spaces gives "-a", "" and "-b", and a
                // quoted value containing spaces is split as well.
                string[] args = m_strHostCml.Split(' ');
                foreach (string arg in args)
                {
                    m_listArguments.Add(arg);
                }
            }
        }

        /// <summary>
        /// Returns the ProductVersion from the file's version resource, which is null when the file
        /// carries none.
        /// </summary>
        private string getVersionInfo(FileInfo bravozaBinDll)
        {
            System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(bravozaBinDll.ToString());

            return fileInfo.ProductVersion;
        }

        private static readonly ILog logger = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ILog tracer = LogManager.GetLogger
            ("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private string m_strBravozaFolder;

        private string m_strHostLogFile;

        private string m_strHostFolder;

        private string m_strHostCml;

        private FileInfo m_strHostSrvExe;

        private string m_strSearchPathAppend;

        private Bravoza.IConfig m_Config;

        private const string BaseHostExeName = "renrora_a3host";

        /// <summary>The engine library that must lie in the engine's Bin folder.</summary>
        internal const string EngineLibraryFile = "libaimms3.dll";

        private List<string> m_listArguments;

        /// <summary>
        /// Machine field values of the PE/COFF file header, under the format's IMAGE_FILE_MACHINE
        /// names.
        /// </summary>
        private enum MachineType : ushort
        {
            IMAGE_FILE_MACHINE_UNKNOWN = 0x0000,
            IMAGE_FILE_MACHINE_AM33 = 0x1d3,
            IMAGE_FILE_MACHINE_AMD64 = 0x8664,
            IMAGE_FILE_MACHINE_ARM = 0x1c0,
            IMAGE_FILE_MACHINE_EBC = 0xebc,
            IMAGE_FILE_MACHINE_I386 = 0x014c,
            IMAGE_FILE_MACHINE_IA64 = 0x0200,
            IMAGE_FILE_MACHINE_M32R = 0x9041,
            IMAGE_FILE_MACHINE_MIPS16 = 0x266,
            IMAGE_FILE_MACHINE_MIPSFPU = 0x366,
            IMAGE_FILE_MACHINE_MIPSFPU16 = 0x466,
            IMAGE_FILE_MACHINE_POWERPC = 0x01F0,
            IMAGE_FILE_MACHINE_POWERPCFP = 0x01f1,
            IMAGE_FILE_MACHINE_R4000 = 0x166,
            IMAGE_FILE_MACHINE_SH3 = 0x1a2,
            IMAGE_FILE_MACHINE_SH3DSP = 0x1a3,
            IMAGE_FILE_MACHINE_SH4 = 0x1a6,
            IMAGE_FILE_MACHINE_SH5 = 0x1a8,
            IMAGE_FILE_MACHINE_THUMB = 0x1c2,
            IMAGE_FILE_MACHINE_WCEMIPSV2 = 0x0169
        }

        /// <summary>
        /// Reads the target architecture of a DLL from its PE header.
        /// </summary>
        private static MachineType GetDllMachineType(string dllPath)
        {
            // see http://www.microsoft.com/whdc/system/platform/firmware/PECOFF.mspx

            if (!File.Exists(dllPath))
            {
                throw new System.IO.FileLoadException("file not found: " + dllPath);
            }

            System.IO.FileStream fs = new System.IO.FileStream(dllPath, System.IO.FileMode.Open, FileAccess.Read);
            System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
            // Offset 0x3c of the DOS header holds the 32-bit file offset of the PE signature.
            fs.Seek(0x3c, System.IO.SeekOrigin.Begin);

            Int32 peOffset = br.ReadInt32();
            fs.Seek(peOffset, System.IO.SeekOrigin.Begin);

            // The signature bytes 'P', 'E', 0, 0 read as a little-endian UInt32 give 0x4550.
            UInt32 peHead = br.ReadUInt32();

            const int IMAGE_NT_SIGNATURE = 0x4550; // PE00

            if (peHead != IMAGE_NT_SIGNATURE)
            {
                throw new System.Exception("Can't find PE header");
            }

            // The Machine field is the two bytes right after the signature; the cast keeps any
            // value, including ones the enum does not name.
            MachineType machineUint = (MachineType)br.ReadUInt16();
            br.Close();
            fs.Close();

            return machineUint;
        }
    }
}
