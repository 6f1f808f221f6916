using System;
using System.Collections;

using armi4net.Implementation;

namespace armi4net
{
    /// <summary>
    /// Class with factory methods for instantiating Config, resource resolver and core
    /// </summary>
    public static class ARMI
    {
        /// <summary>
        /// Creates a default config instance
        /// </summary>
        /// <returns>IConfig</returns>
        public static IConfig createDefaultConfig()
        {
            // Each call returns a new, independent config.
            return new Config();
        }

        /// <summary>
        /// Creates a default resource resolver instance
        /// </summary>
        /// <returns>IResourceResolver</returns>
        public static IResourceResolver createDefaultResourceResolver()
        {
            return new DefaultResourceResolver();
        }

        /// <summary>
        /// Factory creates an instance of the ARMI4net core component using the environment variables.
        /// </summary>
        /// <param name="resourceResolver">to use use to resolve resources</param>
        /// <param name="config">the ARMI4net <code><see cref="Config"/></code></param>
        /// <returns><code><see cref="ICore"/></code></returns>
        public static ICore createInstance(IResourceResolver resourceResolver, IConfig config)
        {
            // Reads the process environment at creation time; later changes to the environment are
            // not seen by this core.
            return new Core(resourceResolver, config, Environment.GetEnvironmentVariables());
        }

        /// <summary>
        /// Factory method to create an instance of the ARMI4net core component.
        /// 
        /// Override the check in the environment variables.
        /// </summary>
        /// <param name="resourceResolver">to find and read objects from</param>
        /// <param name="config">the ARMI4net <code><see cref="Config"/></code></param>
        /// <param name="env">configuration environment variable name-value pairs for example getEnvironmentVariables()</param>
        /// <returns><code><see cref="ICore"/></code></returns>
        public static ICore createInstance(IResourceResolver resourceResolver, IConfig config, IDictionary env)
        {
            // Lets tests or hosts supply their own name-value pairs instead of the real
            // environment.
            return new Core(resourceResolver, config, env);
        }
    }
}
