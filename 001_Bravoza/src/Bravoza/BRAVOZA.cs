/*
 * Static entry point that hands config creation and session opening to InstanceProvider; the
 * two-argument openSession fills in a freshly created default config.
 */
namespace Bravoza
{
    using System;
    using Bravoza.core;

    public class BRAVOZA
    {
       
        public static IConfig createDefaultConfig()
        {
            return InstanceProvider.createDefaultConfig();
        }

        public static ISession openSession(String bravozaLocation, String projectLocation, IConfig sessionConfig)
        {
            return InstanceProvider.openSession(bravozaLocation, projectLocation, sessionConfig);
        }

        public static ISession openSession(String bravozaLocation, String projectLocation)
        {
            // Each call builds a new default config.
            return BRAVOZA.openSession(bravozaLocation, projectLocation, BRAVOZA.createDefaultConfig());
        }

    }

}
