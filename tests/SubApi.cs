/*
 * Types for the sub-API that HostTests serves: a registration maps IGreeter to Greeter, a
 * configuration action puts a mark into HttpConfiguration.Properties, and a module adds a header
 * on each request. GreetingController gets its IGreeter through the constructor and returns the
 * greeting with the mark.
 */
using privilix.stg.api.foundation.dependencies;
using privilix.stg.api.foundation.interfaces;
using System;
using System.Web;
using System.Web.Http;

namespace privilix.stg.api.foundation.tests
{
    // The test assembly serves as a small sub-API: HostTests puts it into the bin/ folder of a real host.

    public interface IGreeter
    {
        string Greet();
    }

    public class Greeter : IGreeter
    {
        /// <summary>
        /// Each instance gets its own Guid, so greetings from different instances differ.
        /// </summary>
        private Guid Id { get; } = Guid.NewGuid();

        public string Greet()
        {
            return "hello " + Id;
        }
    }

    public class GreeterRegistration : IDependencyConfigurationAction
    {
        public void Configure(IDependencyContainer container)
        {
            container.RegisterType<IGreeter, Greeter>();
        }
    }

    public class MarkConfiguration : IHttpConfigurationAction
    {
        public void Configure(HttpConfiguration c)
        {
            c.Properties["mark"] = "configured";
        }
    }

    public class HeaderModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            // Runs at the start of each request the application handles, so the header is on the
            // controller's answer too.
            application.BeginRequest += (o, e) => ((HttpApplication)o).Response.AppendHeader("X-Sub-Api", "module");
        }

        public void Dispose()
        {
        }
    }

    public class GreetingController : ApiController
    {
        private IGreeter Greeter { get; }

        public GreetingController(IGreeter greeter)
        {
            Greeter = greeter;
        }

        /// <summary>
        /// The template is only "hello"; the test reaches it at Greeting/hello under the configured
        /// root.
        /// </summary>
        [Route("hello")]
        [HttpGet]
        public object Hello()
        {
            // Reads the mark from the configuration this request runs under; the indexer throws if
            // MarkConfiguration never set it.
            return new { greeting = Greeter.Greet(), mark = Configuration.Properties["mark"] };
        }
    }
}
