namespace privilix.stg.api.foundation.dependencies
{
    /// <summary>
    /// Used to implement dependency registrations using any container.
    /// </summary>
    public interface IDependencyConfigurationAction
    {
        /// <summary>
        /// Called once at startup, and only when dependency resolution is enabled.
        /// </summary>
        void Configure(IDependencyContainer container);
    }
}
