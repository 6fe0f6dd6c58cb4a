using privilix.stg.api.foundation.configuration;
using privilix.stg.api.foundation.dependencies;
using privilix.stg.api.foundation.interfaces;
using privilix.stg.api.foundation.probes;
using privilix.stg.api.foundation.routing;
using privilix.stg.api.foundation.toextract;
using System;
using System.IO;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using Unity;

namespace privilix.stg.api.foundation
{
    /// <summary>
    /// This class is intended to be subclassed by the host application (e.g. privilix.stg.api.host) and configured by subordinate apis (e.g. internaltransfer).<para />
    /// 1- WebApiConfig should be deleted and all Register() calls moved into the Application_Start() overload here. If there are other configuration settings that<para />
    ///     doesn't participate in client->api registration, update ConfigureHttp() below.<para />
    /// 2- Inject your connection string repository over the default repository in Application_Start() so it can be used to fetch customers repository data.<para />
    /// 3- No other changes should be needed to API implementation assemblies.<para />
    /// </summary>
    public abstract class ExtendableHttpApplication : HttpApplication
    {
        /// <summary>
        /// Plugin assemblies are discovered only in this bin folder. Subfolders are not scanned.
        /// </summary>
        private string _RootPath { get; }

        private IInterfaceEnumerator _InterfaceEnumerator { get; }


        private string ApiRoot { get; }
        private bool UseApiDependencyResolution { get; }
        private bool UseApiRoutes { get; }


        /// <summary>
        /// ASP.NET may create several HttpApplication instances, so this constructor and Init can
        /// run more than once per app domain. The settings are read again each time.
        /// </summary>
        protected ExtendableHttpApplication()
        {
            _RootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");

            ApiConfigurationManager configManager = new ApiConfigurationManager();

            ApiRoot = configManager.GetAppSetting(ApiConfigurationManager.API_ROOT_KEY) ?? "";
            // Missing keys fall back to the defaults in ApiConfigurationManager, which are "true"
            // for both switches.
            UseApiDependencyResolution = ParseBooleanSetting(configManager.GetAppSetting(ApiConfigurationManager.API_DEPENDENCYRESOLUTION_KEY));
            UseApiRoutes = ParseBooleanSetting(configManager.GetAppSetting(ApiConfigurationManager.API_ROUTES_KEY));

            _InterfaceEnumerator = new InterfaceEnumerator(configManager);
        }


        /// <summary>
        /// Null or unparsable text counts as false. Case is ignored, so "True" gives true and "yes"
        /// gives false.
        /// </summary>
        private bool ParseBooleanSetting(string setting)
        {
            bool match;
            return bool.TryParse(setting, out match) && match;
        }
 

        public override void Init()
        {
            base.Init();

            // Registered before the discovered modules so its BeginRequest handler runs first and
            // can end probe requests early.
            TopProbeHttpModule topProbe = new TopProbeHttpModule(ApiRoot);
            topProbe.Init(this);

            // Scans bin and creates new module instances on every Init, one set per
            // HttpApplication instance.
            EnumerateAndInvokeModuleInit(this);
        }

        /// <summary>
        /// Overriding this method is special: DO NOT call base.Application_Start() or use an actual method.
        /// In Global.asax.cs, define Application_Start() and simply call GlobalConfiguration.Configure(WebApiConfig.Register);
        /// </summary>
        protected virtual void Application_Start()
        {
            // ASP.NET calls Application_Start once per app domain. GlobalConfiguration.Configure
            // runs Configure and then initializes the configuration.
            GlobalConfiguration.Configure(Configure);
        }

        private void Configure(HttpConfiguration c)
        {
            // The resolver is set before routes are mapped, and IHttpConfigurationAction
            // implementations run last so they see everything configured above.
            ConfigureDependencyResolution(c);

            ConfigureRoutes(c);

            ConfigureJsonFormatter(c.Formatters.JsonFormatter);

            EnumerateAndInvokeHttpConfiguration(c);
        }
        private void ConfigureDependencyResolution(HttpConfiguration c)
        {
            if (!UseApiDependencyResolution)
            {
                return;
            }

            // The root container lives as long as the resolver. Per-request child containers come
            // from BeginScope.
            UnityContainer unityContainer = new UnityContainer();
            WrappedUnityContainer container = new WrappedUnityContainer(unityContainer);

            EnumerateAndInvokeDependencyConfiguration(container);

            //register unity with the web api host
            c.DependencyResolver = new UnityDependencyResolver(unityContainer);

        }
        private void ConfigureRoutes(HttpConfiguration c)
        {
            if (!UseApiRoutes)
            {
                return;
            }

            // Every attribute route is placed under ApiRoot, e.g. "apis/v1" plus "probes" gives
            // "apis/v1/probes".
            c.MapHttpAttributeRoutes(new ApiDirectRouteProvider(ApiRoot));

            c.EnsureInitialized();
        }
        /// <summary>
        /// The mapping matches when text/html appears anywhere in Accept, e.g.
        /// "text/html,application/xhtml+xml". Replacing SerializerSettings drops any settings the
        /// formatter had before.
        /// </summary>
        private void ConfigureJsonFormatter(JsonMediaTypeFormatter jsonFormatter)
        {
            //jqgrid in some browsers sends Accepts-Headers content type: text/html which doesn't work.
            //this tells the framework to serialize json when text/html is specified
            jsonFormatter.MediaTypeMappings.Add(new RequestHeaderMapping("Accept", "text/html",
                StringComparison.InvariantCultureIgnoreCase, true, "application/json"));

            //ignore null values
            jsonFormatter.SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore };
        }


        /// <summary>
        /// Initialize any <see cref="IHttpModule"/> implementations.
        /// </summary>
        private void EnumerateAndInvokeModuleInit(HttpApplication context)
        {
            foreach (IHttpModule module in _InterfaceEnumerator.EnumerateInterfaceOccurrences<IHttpModule>(_RootPath))
            {
                module.Init(context);
            }
        }

        /// <summary>
        /// Configure the dependency resolver for any <see cref="IDependencyConfigurationAction"/> implementations.
        /// </summary>
        private void EnumerateAndInvokeDependencyConfiguration(IDependencyContainer container)
        {
            foreach (var configuration in _InterfaceEnumerator.EnumerateInterfaceOccurrences<IDependencyConfigurationAction>(_RootPath))
            {
                configuration.Configure(container);
            }
        }

        /// <summary>
        /// Call Configure(HttpConfiguration) fluently on any <see cref="IHttpConfigurationAction"/> implementations.
        /// </summary>
        private void EnumerateAndInvokeHttpConfiguration(HttpConfiguration c)
        {
            foreach (var configuration in _InterfaceEnumerator.EnumerateInterfaceOccurrences<IHttpConfigurationAction>(_RootPath))
            {
                configuration.Configure(c);
            }
        }
    }
}
