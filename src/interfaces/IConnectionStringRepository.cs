namespace privilix.stg.api.foundation.interfaces
{
    /// <summary>
    /// This should return the SQL Server connection string by tenant id
    /// so the framework can pass that to handlers which implement 
    /// IConnectionStringReceiver.
    /// This connection string should be permanently managed by the
    /// service infrastructure and not by the host environment or the
    /// client.
    /// To have the framework use this implementation, register it in the
    /// framework: app.For(typeof(IConnectionStringRepository)).Use(typeof(YourConnectionStringRepository));
    /// </summary>
    public interface IConnectionStringRepository
    {
        /// <summary>
        /// Returns the connection string for the given tenant id. Handling of unknown or null ids
        /// is up to the implementation.
        /// </summary>
        string GetConnectionString(string tenantid);
    }
}
