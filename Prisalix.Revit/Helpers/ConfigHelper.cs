/*
 * Static helpers that read appSettings values from the config file beside an assembly. The file is
 * found by appending ".config" to the assembly's path.
 */
using System;
using System.Configuration;

namespace Prisalix.Revit.Helpers
{
    public static class ConfigHelper
    {
        public static string GetConfigProperty(string key, Type type)
        {
            
            // Uses the loaded location of the type's assembly, so C:\Addins\Tools.dll reads
            // C:\Addins\Tools.dll.config.
            var config = GetConfig(type.Assembly.Location);

            // A missing key makes the indexer return null, so reading Value throws.
            return config.AppSettings.Settings[key].Value;

        }

        public static string GetConfigProperty(string key, string assemblyLocation)
        {

            var config = GetConfig(assemblyLocation);

            return config.AppSettings.Settings[key].Value;

        }

        private static System.Configuration.Configuration GetConfig(string assemblyLocation)
        {
            var configurationFilePath = assemblyLocation + ".config";

            var map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = configurationFilePath;

            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None );

            return config;
        }
    }
}
