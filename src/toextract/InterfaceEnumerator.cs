/*
 * Finds classes that implement a given interface in the dll files of a directory and creates one
 * instance of each. ExtendableHttpApplication uses it on its bin folder to find HTTP modules,
 * dependency configuration actions and HTTP configuration actions. Files are filtered by the
 * configured exclusion list and sorted by path, and types within an assembly are sorted by full
 * name, so instances come back in a stable order.
 */
using privilix.stg.api.foundation.configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace privilix.stg.api.foundation.toextract
{
    public class InterfaceEnumerator : IInterfaceEnumerator
    {
        private IEnumerable<string> ExcludedAssemblies { get; }

        public InterfaceEnumerator(ApiConfigurationManager configurationManager)
        {
            // The comma-separated setting is trimmed and empty entries are dropped, so " a.dll,
            // ,b.dll" yields a.dll and b.dll.
            ExcludedAssemblies = (configurationManager.GetAppSetting(ApiConfigurationManager.API_EXCLUDEFROMENUMERATION_KEY) ?? "")
                .Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0);
        }

        /// <summary>
        /// Enumerate all classes implementing the given interface that are defined in any of the dlls present in the given path.
        /// </summary>
        /// <typeparam name="T">an interface type</typeparam>
        public IEnumerable<T> EnumerateInterfaceOccurrences<T>(string path)
        {
            if (!typeof(T).IsInterface)
            {
                throw new ArgumentException("T must be interface");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("argument must not be empty", "path");
            }

            // ToList creates the instances once here rather than on each enumeration by the
            // caller.
            return GetAssemblies(path)
                .SelectMany(a => GetInstances<T>(a))
                .ToList();
        }

        private IEnumerable<string> GetAssemblies(string path)
        {
            // Exclusion is a case-sensitive suffix match on the full path, so with the defaults
            // the foundation and host dlls are skipped.
            return
                //get all *.dll in given directory
                Directory.EnumerateFiles(path, "*.dll")
                    //that aren't in the excluded list
                    .Where(f => !ExcludedAssemblies.Any(ex => f.EndsWith(ex)))
                    //sorted by file path
                    .OrderBy(s => s);
        }

        private IEnumerable<T> GetInstances<T>(string path)
        {
            List<T> instances = new List<T>();
            AppDomain domain = null;
            
            try
            {
                // Each assembly is inspected with a fresh domain, which is unloaded in the finally
                // block even when loading fails.
                domain = AppDomain.CreateDomain("InspectionDomain", AppDomain.CurrentDomain.Evidence);
                AssemblyName name = AssemblyName.GetAssemblyName(path);

                var types = domain.Load(name)
                    .GetTypes()
                    .Where(x => x.IsClass && !x.IsAbstract && typeof(T).IsAssignableFrom(x))
                    .OrderBy(x => x.FullName);
                    
                foreach (Type type in types)
                {
                    T instance = (T)Activator.CreateInstance(type);
                    instances.Add(instance);
                }
            }
            catch { }
            finally
            {
                if (domain != null)
                {
                    try
                    {
                        AppDomain.Unload(domain);
                    }
                    catch { }
                }
            }

            // Any failure while loading or instantiating ends the scan of this assembly silently.
            // The method then returns whatever instances were created before the failure.
            return instances;
        }

    }
}
