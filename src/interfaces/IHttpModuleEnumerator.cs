using System.Collections.Generic;
using System.Web;

namespace privilix.stg.api.foundation.interfaces
{
    /// <summary>
    /// Returns the IHttpModules for the sub-api to be added to the IIS request pipeline. 
    /// HttpModules are required to implement the Init and Dispose methods and also involves some local-system configuration.
    /// To register the sub-api's IHttpModule implementation with the IIS request pipeline, edit your sub-api's Web.Config and add
    /// to the <system.webServer> | <modules> element the following: <add name="myhttpmodule" type="sub.api.HttpModuleImplementation, sub.api.dllName"/>
    /// Replace the type and assembly attributes with your implementation's values.
    /// To have the framework read your methods, you will need to bind this GetHttpModules() call to your HttpModule implementation:
    /// For example: app.For(typeof(IHttpModuleEnumerator)).Use(typeof(YourModuleEnumeratorImplementation));
    /// </summary>
    [System.Obsolete("IHttpModuleEnumerator is no longer required. ExtendableHttpApplication loads all IHttpModule implementations that are found.")]
    public interface IHttpModuleEnumerator
    {
        /// <summary>
        /// ExtendableHttpApplication does not call this. Instead it initializes every IHttpModule
        /// with a public parameterless constructor found in scanned bin assemblies, once per
        /// HttpApplication instance.
        /// </summary>
        IEnumerable<IHttpModule> GetHttpModules();
    }
}
