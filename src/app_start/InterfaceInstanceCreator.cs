/*
 * Creates the one concrete class in a given assembly that implements an interface, using its
 * public parameterless constructor. The assembly is fixed when the creator is constructed.
 */
using System;
using System.Linq;
using System.Reflection;

namespace privilix.stg.api.foundation.app_start
{
    [Obsolete("Use ExtendableHttpApplication instead of InterfaceInstanceCreator")]
    public class InterfaceInstanceCreator
    {
        private Assembly Assembly { get; }

        public InterfaceInstanceCreator(Assembly assembly)
        {
            Assembly = assembly;
        }

        public T CreateInstance<T>() where T : class
        {
            Type interfaceType = typeof(T);
            if (!interfaceType.IsInterface)
            {
                throw new ArgumentException("T must be an interface");
            }

            var implTypes = Assembly
                .GetTypes()
                .Where(type => interfaceType.IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract);

            // If no class matches, or more than one does, it throws TypeLoadException naming the
            // assembly and the interface. Count and First each run the type query again.
            if (implTypes.Count() == 1)
            {
                return (T)Activator.CreateInstance(implTypes.First());
            }

            throw new TypeLoadException("Assembly " + Assembly.GetName().Name + " must contain exactly one implementation of Type " + typeof(T).Name + ".");
        }
    }
}
