using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace privilix.stg.api.foundation.probes
{
    /// <summary>
    /// Implements a simple live/Top Probe as an http module so that it's executed early in the pipeline and can be accessed without .NET basic auth, session auth, etc.
    /// </summary>
    internal class TopProbeHttpModule : IHttpModule
    {
        private const string TOP_PROBE_PATH = "/probes/top";
        private Regex TopProbeRelativePathMatcher { get; }


        public TopProbeHttpModule(string apiRoot)
        {
            if (apiRoot == null)
            {
                throw new ArgumentNullException("apiRoot");
            }
            if (!string.IsNullOrWhiteSpace(apiRoot))
            {
                apiRoot = "/" + apiRoot.Trim('/');
            }

            // Matches the app-relative path. Root "/apis/v1/" becomes "~/apis/v1/probes/top",
            // optionally followed by "/..." or "?...". An empty root gives "~/probes/top".
            TopProbeRelativePathMatcher = new Regex("~" + apiRoot + TOP_PROBE_PATH + @"([/?].*)*$");
        }

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (o, e) => BeginRequest(new HttpContextWrapper(((HttpApplication)o).Context));
        }

        public void Dispose()
        {
        }

        public void BeginRequest(HttpContextBase context)
        {
            //if request is to /probes/top, return 204 and stop processing request
            if (TopProbeRelativePathMatcher.IsMatch(context.Request.AppRelativeCurrentExecutionFilePath))
            {
                context.Response.StatusCode = (int)HttpStatusCode.NoContent;
                // Ending here skips authentication, routing and the controller.
                context.Response.End();
                return;
            }
        }
    }
}
