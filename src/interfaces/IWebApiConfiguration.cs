/*
 * Earlier combined contract for HTTP configuration and type registration, now marked obsolete in
 * favour of IHttpConfigurationAction.
 */
using System.Web.Http;
using privilix.stg.api.foundation.dependencies;

namespace privilix.stg.api.foundation.interfaces
{
    [System.Obsolete("IHttpConfigurationAction replaces IWebApiConfiguration. RegisterType is handled by product-specific dependency managers.")]
    public interface IWebApiConfiguration: IHttpConfigurationAction
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
    }
}
