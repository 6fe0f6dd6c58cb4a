/*
 * Minimal registration surface handed to IDependencyConfigurationAction implementations.
 */
namespace privilix.stg.api.foundation.dependencies
{

    public interface IDependencyContainer
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
    }
}
