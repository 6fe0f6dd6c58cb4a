/*
 * Prepends a fixed API root to the route prefix of each attribute-routed controller, so sub-API
 * controllers share one base path.
 */
using System;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace privilix.stg.api.foundation.routing
{
    internal class ApiDirectRouteProvider: DefaultDirectRouteProvider
    {
        private string RoutePrefix { get; }


        public ApiDirectRouteProvider(string prefix)
        {
            RoutePrefix = prefix;
        }

        protected override string GetRoutePrefix(HttpControllerDescriptor controllerDescriptor)
        {
            string controllerPrefix = base.GetRoutePrefix(controllerDescriptor);
            return GetRoutePrefixForController(controllerDescriptor.ControllerName, controllerPrefix);
        }

        private string GetRoutePrefixForController(string controllerName, string controllerPrefix)
        {
            // With root "apis/v1", a controller with [RoutePrefix("probes")] gets
            // "apis/v1/probes". A controller without a prefix uses its controller name, for
            // example "apis/v1/Orders" for OrdersController.
            if (!string.IsNullOrWhiteSpace(controllerPrefix))
            {
                return RoutePrefix + "/" + controllerPrefix;
            }
            else if (!string.IsNullOrWhiteSpace(controllerName))
            {
                return RoutePrefix + "/" + controllerName;
            }
            else
            {
                // Without a prefix or a name no route prefix can be built, so route registration
                // fails.
                throw new Exception("Controller name or prefix are required");
            }
        }
    }
}
