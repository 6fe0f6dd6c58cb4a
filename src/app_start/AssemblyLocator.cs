using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;

namespace privilix.stg.api.foundation.app_start
{
    [Obsolete("Use ExtendableHttpApplication instead of AssemblyLocator")]
    public class AssemblyLocator
    {
        /// <summary>
        /// Make sure you the AssemblyKey in the web.config for the Host project is set to the assembly for your API implementation.  Default is privilix.stg.api.host
        /// </summary>
        public static string AssemblyKey { get { return "ApiHost"; } }

        /// <summary>
        /// Default assembly to use if none is specified in the web.config appSettings.
        /// </summary>
        public static string DefaultAssembly { get { return "privilix.stg.api.host"; } }

        private NameValueCollection AppSettings { get; }

        public AssemblyLocator(NameValueCollection appSettings)
        {
            AppSettings = appSettings ?? new NameValueCollection();
        }

        public string AssemblyName
        {
            get
            {
                // Only a missing key falls back to DefaultAssembly. An empty value stays empty,
                // and FindOrLoadAssembly then throws.
                return AppSettings[AssemblyKey] ?? DefaultAssembly;
            }
        }

        /// <summary>
        /// Prefers an assembly already loaded in appDomain, then tries Load. A null domain or any
        /// load failure ends in FileNotFoundException.
        /// </summary>
        public Assembly FindOrLoadAssembly(_AppDomain appDomain)
        {
            Assembly match = null;

            if (appDomain != null)
            {
                match = FindAssemblyInAppDomain(appDomain);

                if (match == null && !string.IsNullOrWhiteSpace(AssemblyName))
                {
                    try
                    {
                        match = appDomain.Load(AssemblyName);
                    }
                    catch { }
                }
            }

            return match ?? throw new FileNotFoundException("Could not find Assembly " + AssemblyName);
        }

        private Assembly FindAssemblyInAppDomain(_AppDomain appDomain)
        {
            if (appDomain == null || string.IsNullOrWhiteSpace(AssemblyName))
            {
                return null;
            }

            // Compares simple names exactly and case-sensitively. Version and culture are ignored.
            return appDomain.GetAssemblies()
                .FirstOrDefault(a => AssemblyName.Equals(a.GetName().Name));
        }
    }
}
