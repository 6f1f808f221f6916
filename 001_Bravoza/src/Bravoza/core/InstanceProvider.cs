/*
 * Opens a session either against a running remote host or against a host process launched locally,
 * and then opens a project in it. openSession checks its arguments and configures log4net once per
 * process through setupLogger. It logs the configuration in use and parses the location as a URI
 * to choose between openInstance and createInstance. Both builders configure the communication
 * layer from the session config, obtain a "Server" stub and pass the core to a new Session; they
 * shut the core down themselves only when no session has taken it over. If opening the project
 * fails, openSession closes the session before the exception leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Bravoza;
using armi4net;
using rapi4net.RAPI;

namespace Bravoza.core {
    internal class InstanceProvider {
        /// <summary>
        /// Two loggers are used: the class logger for events and errors, and a separate one under a
        /// "trace." prefix so call tracing can be switched on or off on its own in the log4net
        /// configuration.
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static readonly ILog tracer = LogManager.GetLogger("trace." + MethodBase.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// Process-wide flag that is set before any configuration work, so only the first session
        /// opened ever configures logging, even when that session has InitLogger turned off.
        /// </summary>
        static bool bLoggerInitialized = false;

        static void setupLogger(IConfig sessionConfig) {
            if (!bLoggerInitialized) {
                bLoggerInitialized = true;

                // With InitLogger false, whatever log4net setup the host application made is left
                // untouched.
                if (sessionConfig.InitLogger) {
                    // Precedence is an XML config file first, then a plain file appender if a log
                    // file name is given, otherwise logging switched off; null and empty strings
                    // both count as absent.
                    if (sessionConfig.LogConfigFileName != null &&
                        sessionConfig.LogConfigFileName.Length > 0) {
                        XmlConfigurator.Configure(new FileInfo(sessionConfig.LogConfigFileName));
                    } else if (sessionConfig.LogFileName != null &&
                        sessionConfig.LogFileName.Length > 0) {
                        // AppendToFile false means the log file is overwritten by the first
                        // session of each process.
                        FileAppender appender = new FileAppender {
                            AppendToFile = false,
                            File = sessionConfig.LogFileName
                        };
                        appender.Layout = new PatternLayout("%date [%-5thread] %-5level %logger - %message%newline");
                        appender.Threshold = Level.Info;
                        // ActivateOptions runs after layout and threshold are set so the appender
                        // opens with those settings.
                        appender.ActivateOptions();
                        // Appender threshold and root level are both Info, so the tracer's Debug
                        // output is dropped in this mode.
                        BasicConfigurator.Configure(appender);
                        ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;
                    } else {
                        // A NullAppender with root level Off means the IsXxxEnabled checks
                        // throughout the code all return false.
                        BasicConfigurator.Configure(new NullAppender());
                        ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Off;
                    }
                }
            }
        }

        /// <summary>
        /// Connects to a host that is already running at strURI: it looks up the object registered
        /// as "Server" in that URI's remote object register and builds a Session with no child
        /// process.
        /// </summary>
        static ISession openInstance(IConfig sessionConfig, String strURI) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("createInstance");
            }

            armi4net.IConfig config = ARMI.createDefaultConfig();

            // Session config values are multiplied by 1000 before they reach the communication
            // config; for example, a Timeout of 30 becomes an invocation timeout of 30000.
            config.ConnectTimeout = sessionConfig.ConnectTimeout * 1000;
            config.InvocationTimeout = sessionConfig.Timeout * 1000;
            try {
                // load applies the caller's communication string over the defaults, and store
                // writes the merged result back into sessionConfig. A failure here is logged and
                // rethrown before any core exists, so there is nothing to shut down.
                config.load(sessionConfig.CommunicationConfig);
                sessionConfig.CommunicationConfig = config.store();
            } catch (Exception e) {
                if (logger.IsErrorEnabled) {
                    logger.Error(e);
                }
                throw e;
            }

            ICore core = ARMI.createInstance(ARMI.createDefaultResourceResolver(), config);

            Session session = null;
            try {
                IRemoteObject objectNameRef = core.getRemoteObjectRegister(strURI).lookupRemoteObject("Server");

                IServer server = core.createStub<IServer>(objectNameRef);
                if (server != null) {
                    session = new Session(core, server, sessionConfig, null);
                    // Clearing core hands ownership to the session, so the finally block no longer
                    // shuts it down and any cleanup after a failure goes through session.close.
                    core = null;
                    session.activate();
                    return session;
                } else {
                    throw new Exception("unable to connect to host");
                }
            } catch (Exception e) {
                if (logger.IsErrorEnabled) {
                    logger.Error("exception caught: {0}", e);
                }
                // Errors from close are swallowed so that the original failure is the one
                // reported, wrapped with the "createSession:" message.
                if (session != null) {
                    try {
                        session.close();
                    } catch (Exception) {
                    }
                }
                throw new Exception("createSession:", e);
            } finally {
                // Core is still set here only when no Session was constructed, for example when
                // the lookup threw or the stub came back null.
                if (core != null) {
                    core.shutdown();
                    core = null;
                }
            }
        }

        /// <summary>
        /// Starts the host as a child process from the folder strBravozaFolder and connects to the
        /// "Server" object in that child's register. prepareAndValidate runs before the
        /// communication core is created, so if it throws there is nothing to clean up. Timeouts,
        /// config write-back and core ownership are handled as in openInstance, except that the
        /// child process is passed to the Session.
        /// </summary>
        static ISession createInstance(IConfig sessionConfig, String strBravozaFolder) {
            if (tracer.IsDebugEnabled) {
                tracer.Debug("createInstance");
            }
            HostProcessStartInfo hostStartInfo = new HostProcessStartInfo(strBravozaFolder, sessionConfig);
            hostStartInfo.prepareAndValidate();
            armi4net.IConfig config = ARMI.createDefaultConfig();
            config.ConnectTimeout = sessionConfig.ConnectTimeout * 1000;
            config.InvocationTimeout = sessionConfig.Timeout * 1000;
            try {
                config.load(sessionConfig.CommunicationConfig);
                sessionConfig.CommunicationConfig = config.store();
            } catch (Exception e) {
                if (logger.IsErrorEnabled) {
                    logger.Error(e);
                }
                throw e;
            }
            ICore core = ARMI.createInstance(ARMI.createDefaultResourceResolver(), config);

            Session session = null;
            try {
                // The child is started through the core's process factory, and its own object
                // register supplies the server reference in place of a URI lookup.
                IChildProcess childProcess = core.getChildProcessFactory().createProcess(hostStartInfo);
                IRemoteObject objectNameRef = childProcess.ObjectRegister.lookupRemoteObject("Server");

                IServer server = core.createStub<IServer>(objectNameRef);
                if (server != null) {
                    session = new Session(core, server, sessionConfig, childProcess);
                    core = null;
                    session.activate();
                    return session;
                } else {
                    throw new Exception("unable to connect to host");
                }
            } catch (Exception e) {
                if (logger.IsErrorEnabled) {
                    logger.Error("exception caught: {0}", e);
                }
                if (session != null) {
                    try {
                        session.close();
                    } catch (Exception) {
                    }
                }
                throw new Exception("createSession:", e);
            } finally {
                if (core != null) {
                    core.shutdown();
                    core = null;
                }
            }
        }

        /// <summary>
        /// Returns a fresh Config carrying its defaults, for callers to adjust before calling
        /// openSession.
        /// </summary>
        internal static IConfig createDefaultConfig() {
            return new Config();
        }

        internal static ISession openSession(String bravozaLocation, String projectLocation, IConfig sessionConfig) {
            if (bravozaLocation == null) {
                throw new BravozaInvalidUseException("The bravozaLocation argument cannot be null.");
            }
            if (projectLocation == null) {
                throw new BravozaInvalidUseException("The projectLocation argument cannot be null.");
            }
            if (sessionConfig == null) {
                throw new BravozaInvalidUseException("The sessionConfig argument cannot be null.");
            }

            // Logging is set up before the first log call in this method so the configuration dump
            // below goes to the chosen destination.
            setupLogger(sessionConfig);

            ProductVersion.Info version = new ProductVersion.Info();
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("{0}{1}", "BRAVOZA SDK C#", version.getDescription());
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("configuration in use:");
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  BravozaLocation='{0}'", bravozaLocation);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  ProjectLocation='{0}'", projectLocation);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  Timeout={0}", sessionConfig.Timeout);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  MaxBufferSize={0}", sessionConfig.MaxBufferSize);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  MaxFlushInBackground={0}", sessionConfig.MaxFlush);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  CommunicationConfig='{0}'", sessionConfig.CommunicationConfig);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  HostLogConfigFileName='{0}'", sessionConfig.HostLogConfigFileName);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  BravozaCommandLine='{0}'", sessionConfig.BravozaCommandLine);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  HostCommandLine='{0}'", sessionConfig.HostCommandLine);
            }
            if (logger.IsInfoEnabled) {
                logger.InfoFormat("  WaitForProcedureCancel='{0}'", sessionConfig.WaitForProcedureCancel);
            }
            Uri uri = null;
            try {
                uri = new Uri(bravozaLocation);
            } catch (Exception e) {
                if (tracer.IsDebugEnabled) {
                    tracer.Debug("unable to parse uri, assuming local create process", e);
                }
            }
            ISession result;
            if (uri == null) {
                result = createInstance(sessionConfig, bravozaLocation);
            } else if (uri.Scheme == "file") {
                result = createInstance(sessionConfig, uri.LocalPath);
            } else {
                result = openInstance(sessionConfig, bravozaLocation);
            }
            try {
                ((Session)result).openProject(projectLocation);
                // Moving the session into tmp and nulling result marks success. The finally block
                // then closes the session only when openProject threw, and that exception still
                // propagates.
                ISession tmp = result;
                result = null;
                return tmp;
            } finally {
                if (result != null) {
                    try {
                        result.close();
                    } catch (Exception e2) {
                        if (logger.IsErrorEnabled) {
                            logger.Error("exception during close in finally: {0}", e2);
                        }
                    }
                }
            }
        }
    }
}
