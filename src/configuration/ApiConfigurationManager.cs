/*
 * Reads the framework's appSettings from the application configuration and falls back to built-in
 * defaults. ExtendableHttpApplication reads the root, routes and dependency-resolution keys
 * through it, and InterfaceEnumerator reads the exclusion list.
 */
using System.Collections.Generic;
using System.Configuration;

namespace privilix.stg.api.foundation.configuration
{
    public class ApiConfigurationManager
    {
        public const string API_DEPENDENCYRESOLUTION_KEY = "privilix.stg.api.dependencyresolution";
        public const string API_EXCLUDEFROMENUMERATION_KEY = "privilix.stg.api.exclude-from-enumeration";
        public const string API_ROOT_KEY = "privilix.stg.api.root";
        public const string API_ROUTES_KEY = "privilix.stg.api.routes";


        private static Dictionary<string, string> DefaultAppSettings { get; } = new Dictionary<string, string> {
            { API_DEPENDENCYRESOLUTION_KEY, "true" },
            { API_EXCLUDEFROMENUMERATION_KEY, "privilix.stg.api.foundation.dll,privilix.stg.api.host.dll" },
            { API_ROOT_KEY, "apis/v1" },
            { API_ROUTES_KEY, "true" },
        };


        public string GetAppSetting(string key)
        {
            string setting = ConfigurationManager.AppSettings[key];
            // Only a missing key falls back to a default; an empty value in the configuration file
            // is returned as is. For example, with no routes entry the result is "true", and an
            // unknown key that has no default gives null.
            if (setting == null)
            {
                if (!DefaultAppSettings.ContainsKey(key))
                {
                    return null;
                }
                setting = DefaultAppSettings[key];
            }
            return setting;
        }

    }
}
