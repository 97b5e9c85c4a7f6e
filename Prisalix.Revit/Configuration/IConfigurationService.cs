/*
 * Contract for looking up appSettings values by key, optionally per assembly.
 */
using System.Reflection;

namespace Prisalix.Revit.Configuration
{
    public interface IConfigurationService
    {
        string GetConfigValue(string appSettingKey, Assembly assembly = null);
    }
}
