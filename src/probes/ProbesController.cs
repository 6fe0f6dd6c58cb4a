/*
 * Exposes health probes under the "probes" route prefix, which ApiDirectRouteProvider extends with
 * the configured API root when API routes are enabled. Index returns a descriptor that links to
 * the top and bottom probes. Top answers 204, and Bottom calls Top in-process and reports OK or
 * 500 with a timestamped probe. Requests matching the top path are normally answered by
 * TopProbeHttpModule before they reach this controller.
 */
using privilix.stg.schema;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace privilix.stg.api.foundation.probes
{
    [RoutePrefix("probes")]
    public class ProbesController : ApiController
    {

        [Route("", Name = "probes/")]
        [HttpGet]
        public HttpResponseMessage Index()
        {
            Probe all = MakeProbe();
            // The child probes are descriptors only; they carry no status or time because they are
            // not run here.
            all.AddItem(MakeProbe("top"));
            all.AddItem(MakeProbe("bottom"));

            return Request.CreateResponse(all);
        }

        /// <summary>
        /// Simple 'live' test, will be intercepted by the TopProbeHttpModule.
        /// </summary>
        [Route("top", Name = "probes/top")]
        [HttpGet]
        public HttpResponseMessage Top()
        {
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Simple 'ready' test which depends on the status of the Top probe.
        /// Returns OK only if the Top probe succeeds.
        /// </summary>
        [Route("bottom", Name = "probes/bottom")]
        [HttpGet]
        public HttpResponseMessage Bottom()
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;

            // Top() is called here as a plain method, so its result comes from this class and not
            // from the HTTP module.
            if (Top().StatusCode != HttpStatusCode.NoContent)
            {
                statusCode = HttpStatusCode.InternalServerError;
            }

            return Request.CreateResponse(statusCode, MakeExecutedProbe("bottom", statusCode));
        }


        private Probe MakeProbe(string code=null)
        {
            Probe res;

            switch (code)
            {
                case null : 
                    res = new Probe { code = "probes", };
                    break;
                case "top":
                    res = new Probe { code = "top", name = "Top Probe" };
                    break;
                case "bottom":
                    res = new Probe { code = "bottom", name = "Bottom Probe" };
                    break;
                default:
                    throw new ArgumentOutOfRangeException("code");
            }

            // Route names are "probes/" plus the code. For the root probe, the null code
            // concatenates to "probes/", which is the name of Index.
            res.self = Url.Link("probes/" + code, new { });

            return res;
        }

        private Probe MakeExecutedProbe(string code, HttpStatusCode statuscode)
        {
            Probe res = MakeProbe(code);
            res.when = DateTime.UtcNow;
            res.status = statuscode.ToString();

            return res;
        }

    }
}
