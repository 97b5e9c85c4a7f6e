/*
 * Reads an appSettings value from the .config file of an assembly, using the assembly given at
 * construction when none is passed. The assembly's code base URI is turned into a path for
 * OpenExeConfiguration. If that path fails to open, the call is retried with "%20" replaced by
 * spaces.
 */
using System;
using System.Configuration;
using System.Reflection;


namespace Prisalix.Revit.Configuration
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly Assembly _configAssembly;

        public ConfigurationService(Assembly configAssembly)
        {
            _configAssembly = configAssembly;
        }

        public string GetConfigValue(string appSettingKey, Assembly assembly = null)
        {
            if (assembly == null)
                assembly = _configAssembly;
            var uri = new Uri(assembly.GetName().CodeBase);

            System.Configuration.Configuration config;
            try
            {
                config = ConfigurationManager.OpenExeConfiguration(uri.AbsolutePath);
            }
            catch (ConfigurationErrorsException)
            {
                var unescapedPath = uri.AbsolutePath.Replace("%20", " ");
                config = ConfigurationManager.OpenExeConfiguration(unescapedPath);

            }

            // A key absent from appSettings makes the indexer return null, so reading Value then
            // throws.
            return config.AppSettings.Settings[appSettingKey].Value;
        }
    }
}
