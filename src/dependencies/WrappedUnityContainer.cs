/*
 * Passes IDependencyContainer registrations through to a Unity container.
 */
using Unity;
using Unity.Lifetime;

namespace privilix.stg.api.foundation.dependencies
{
    internal class WrappedUnityContainer: IDependencyContainer
    {
        private IUnityContainer Container { get; }


        public WrappedUnityContainer(IUnityContainer container)
        {
            Container = container;
        }


        public void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            // Hierarchical lifetime gives each child container, such as a per-request scope, its
            // own instance.
            Container.RegisterType<TFrom, TTo>(new HierarchicalLifetimeManager());
        }
    }
}
