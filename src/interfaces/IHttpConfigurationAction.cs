using System.Web.Http;

namespace privilix.stg.api.foundation.interfaces
{
    /// <summary>
    /// Configure method will be called after most of the API framework has been registered and initialized.<para />
    /// To perform dependency registration, see <see cref="privilix.stg.api.foundation.dependencies.IDependencyConfigurationAction"/>.
    /// </summary>
    public interface IHttpConfigurationAction
    {
        /// <summary>
        /// Runs after dependency resolution, attribute routes and the JSON formatter are set up.
        /// </summary>
        void Configure(HttpConfiguration c);
    }
}
