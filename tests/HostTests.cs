/*
 * Builds a throwaway web site in a temp folder, serves it through a real FastCGI server and nginx,
 * and checks the HTTP answers end to end. HostFixture does everything in its constructor: it
 * copies the test output DLLs into bin/, writes the site's config files, starts both processes and
 * polls until the probes index answers. xUnit creates one fixture for HostTests and hands its
 * Client to every test, so all requests share one running host. Dispose stops the processes and
 * removes the folder.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace privilix.stg.api.foundation.tests
{
    /// <summary>
    /// Lays out a site from example/Global.asax and example/Web.config, with this test assembly as a sub-API in its bin/,
    /// and serves it as example/start does: Mono's FastCGI server behind nginx, on free loopback ports.
    /// </summary>
    public class HostFixture : IDisposable
    {
        private const string Root = "test/v2";

        private string Site { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private Process FastCgi { get; }
        private Process Nginx { get; }

        public HttpClient Client { get; }

        public HostFixture()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            string example = output;
            // Walks up through parent folders from the test output directory, so the test run must
            // sit somewhere below the folder that holds example/.
            while (!File.Exists(Path.Combine(example, "example", "Global.asax")))
            {
                example = Path.GetDirectoryName(example);
            }
            example = Path.Combine(example, "example");

            // CreateDirectory also creates the missing parent, so this one call makes both Site
            // and its bin/.
            Directory.CreateDirectory(Path.Combine(Site, "bin"));
            // Copies every DLL from the test output, including this test assembly and its
            // dependencies, so the host finds the sub-API next to the library it needs.
            foreach (string dll in Directory.GetFiles(output, "*.dll"))
            {
                File.Copy(dll, Path.Combine(Site, "bin", Path.GetFileName(dll)));
            }
            File.Copy(Path.Combine(example, "Global.asax"), Path.Combine(Site, "Global.asax"));
            // an empty exclusion list skips no DLL
            File.WriteAllText(Path.Combine(Site, "Web.config"), File.ReadAllText(Path.Combine(example, "Web.config"))
                .Replace("<system.web>", "<appSettings><add key=\"privilix.stg.api.root\" value=\"" + Root + "\" />"
                    + "<add key=\"privilix.stg.api.exclude-from-enumeration\" value=\"\" /></appSettings><system.web>"));

            // Two separate ports: the FastCGI backend listens on the first and nginx on the
            // second.
            string fastCgiAddress = "127.0.0.1:" + FreePort();
            string address = "127.0.0.1:" + FreePort();
            // Replace leaves the text unchanged if the example config stops using these exact
            // addresses, and the servers would then use the example's fixed ports.
            File.WriteAllText(Path.Combine(Site, "nginx.conf"), File.ReadAllText(Path.Combine(example, "nginx.conf"))
                .Replace("127.0.0.1:9000", fastCgiAddress)
                .Replace("127.0.0.1:8080", address));

            // Maps the virtual root / to the Site folder and has the server listen on TCP at the
            // port that nginx.conf now points to.
            FastCgi = Start("fastcgi-mono-server4", "/applications=/:" + Site + " /socket=tcp:" + fastCgiAddress);
            // -p makes relative paths in nginx.conf resolve inside Site; -e stderr sends the error
            // log into the redirected stream that Start reads.
            Nginx = Start("nginx", "-p " + Site + "/ -c " + Site + "/nginx.conf -e stderr");

            Client = new HttpClient { BaseAddress = new Uri("http://" + address + "/" + Root + "/") };
            // a browser's Accept header: the answers must still be JSON, not XML
            Client.DefaultRequestHeaders.Accept.ParseAdd("text/html,application/xml;q=0.9,*/*;q=0.8");
            // the first request compiles Global.asax and starts the application
            for (int tries = 0; tries < 120; tries++)
            {
                try
                {
                    // Before nginx listens, the blocking .Result throws an AggregateException,
                    // which the catch below swallows so the loop retries.
                    if (Client.GetAsync("probes").Result.StatusCode == HttpStatusCode.OK)
                    {
                        return;
                    }
                }
                catch (AggregateException) { }
                // 120 tries of 500 ms give the host about a minute, plus the time the requests
                // themselves take.
                Thread.Sleep(500);
            }
            // A constructor that throws returns no object that anyone could dispose, so the
            // processes and folder are cleaned up here.
            Dispose();
            throw new TimeoutException("the host did not answer at " + Client.BaseAddress);
        }

        /// <summary>
        /// Port 0 lets the system choose a free loopback port; stopping the listener releases it so
        /// a server can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process Start(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Reading both redirected streams asynchronously keeps the pipe buffers from filling,
            // which could otherwise block a chatty child process.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public void Dispose()
        {
            // Stops nginx before its backend; processes that have already exited are skipped,
            // since Kill would fail on them.
            foreach (Process process in new[] { Nginx, FastCgi }.Where(p => !p.HasExited))
            {
                process.Kill();
                // Waits for each process to exit so none still holds files in Site when it is
                // deleted.
                process.WaitForExit();
            }
            Directory.Delete(Site, true);
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one HostFixture for all tests in this class.
    /// </summary>
    public class HostTests : IClassFixture<HostFixture>
    {
        private HttpClient Client { get; }

        public HostTests(HostFixture host)
        {
            Client = host.Client;
        }

        private async Task<JObject> GetJson(string path, HttpStatusCode expected)
        {
            HttpResponseMessage response = await Client.GetAsync(path);
            Assert.Equal(expected, response.StatusCode);
            // The client's Accept header prefers HTML and XML, so this check shows the host still
            // answers JSON.
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ProbesIndex_ListsTopAndBottomWithSelfLinks_AsJsonWithoutNulls()
        {
            JObject probes = await GetJson("probes", HttpStatusCode.OK);

            Assert.Equal("probes", (string)probes["code"]);
            Assert.Equal(Client.BaseAddress + "probes", (string)probes["self"]);
            Assert.Equal(new[] { "top", "bottom" }, probes["items"].Select(p => (string)p["code"]));
            Assert.Equal(Client.BaseAddress + "probes/bottom", (string)probes["items"][1]["self"]);
            // No literal null appears in the serialized answer, so null properties are left out.
            // That is why the top item has no "when" key and the indexer below yields null.
            Assert.DoesNotContain("null", probes.ToString());
            Assert.Null(probes["items"][0]["when"]);
        }

        [Theory]
        [InlineData("probes/top")]
        [InlineData("probes/top/x")]
        [InlineData("probes/top?x=1")]
        public async Task TopProbe_AnswersNoContentFromTheModule(string path)
        {
            // An exact path, a deeper segment and a query string all get the same empty 204
            // answer.
            HttpResponseMessage response = await Client.GetAsync(path);

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Empty(await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task BottomProbe_AnswersOkWithStatusAndTime()
        {
            JObject bottom = await GetJson("probes/bottom", HttpStatusCode.OK);

            Assert.Equal("OK", (string)bottom["status"]);
            // JObject.Parse turns ISO date strings into Date tokens by default, so this checks
            // that "when" holds a date.
            Assert.Equal(JTokenType.Date, bottom["when"].Type);
        }

        [Fact]
        public async Task SubApi_ControllerUnderRootAndControllerName_WithItsRegistrationConfigurationAndModule()
        {
            // The first response is read without GetJson so its headers can be checked as well.
            HttpResponseMessage response = await Client.GetAsync("Greeting/hello");
            JObject first = JObject.Parse(await response.Content.ReadAsStringAsync());
            JObject second = await GetJson("Greeting/hello", HttpStatusCode.OK);

            Assert.Equal("module", response.Headers.GetValues("X-Sub-Api").Single());
            Assert.Equal("configured", (string)first["mark"]);
            Assert.StartsWith("hello ", (string)first["greeting"]);
            // one child container per request: each request gets its own Greeter
            Assert.NotEqual((string)first["greeting"], (string)second["greeting"]);
        }
    }
}
