/*
 * Tests the library classes directly, in this process and without a host. The small interfaces
 * below give the cases the creators must handle: IOnce has one implementation, INever none and
 * ITwice two.
 */
using privilix.stg.api.foundation.app_start;
using privilix.stg.api.foundation.configuration;
using privilix.stg.api.foundation.toextract;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

#pragma warning disable CS0618 // AssemblyLocator and InterfaceInstanceCreator are obsolete but still public

namespace privilix.stg.api.foundation.tests
{
    public interface IOnce { }
    public class Once : IOnce { }

    public interface INever { }

    public interface ITwice { }
    public class TwiceB : ITwice { }
    /// <summary>
    /// Declared after TwiceB, so an A-then-B result shows sorting by name, not declaration order.
    /// </summary>
    public class TwiceA : ITwice { }

    public class LibraryTests
    {
        private static Assembly TestAssembly { get; } = typeof(LibraryTests).Assembly;

        [Fact]
        public void InterfaceEnumerator_CreatesEachImplementationInNameOrder_SkippingExcludedFiles()
        {
            // A fresh, uniquely named folder, so only the two copies below are enumerated.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                // The copy keeps its real file name, so the enumerator reads it.
                File.Copy(TestAssembly.Location, Path.Combine(folder, Path.GetFileName(TestAssembly.Location)));
                // the same assembly under an excluded file name: its classes would be found twice if it were read
                File.Copy(TestAssembly.Location, Path.Combine(folder, "privilix.stg.api.host.dll"));

                var found = new InterfaceEnumerator(new ApiConfigurationManager()).EnumerateInterfaceOccurrences<ITwice>(folder);

                // Exactly two instances, one of each class: the excluded copy adds none.
                Assert.Equal(new[] { typeof(TwiceA), typeof(TwiceB) }, found.Select(x => x.GetType()));
            }
            finally
            {
                // The finally block removes the folder even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void InterfaceEnumerator_RefusesNonInterfaceAndMissingPath()
        {
            var enumerator = new InterfaceEnumerator(new ApiConfigurationManager());

            // A class as type argument, a null path and a whitespace-only path are each refused,
            // with the exception types shown.
            Assert.Throws<ArgumentException>(() => enumerator.EnumerateInterfaceOccurrences<Once>("."));
            Assert.Throws<ArgumentNullException>(() => enumerator.EnumerateInterfaceOccurrences<IOnce>(null));
            Assert.Throws<ArgumentException>(() => enumerator.EnumerateInterfaceOccurrences<IOnce>(" "));
        }

        [Fact]
        public void ApiConfigurationManager_GivesDefaultsForItsKeysAndNullForOthers()
        {
            var configManager = new ApiConfigurationManager();

            // The test runner's config sets no API root, so the built-in default comes back; an
            // unknown key gives null instead.
            Assert.Equal("apis/v1", configManager.GetAppSetting(ApiConfigurationManager.API_ROOT_KEY));
            Assert.Null(configManager.GetAppSetting("no.such.key"));
        }

        [Fact]
        public void AssemblyLocator_FindsLoadedAssembly_LoadsAnother_AndFailsForUnknown()
        {
            // The ApiHost entry names the assembly to look for; one already loaded is returned as
            // the same instance.
            var loaded = new AssemblyLocator(new NameValueCollection { { "ApiHost", TestAssembly.GetName().Name } });
            Assert.Same(TestAssembly, loaded.FindOrLoadAssembly(AppDomain.CurrentDomain));

            // A referenced assembly named here is loaded by name and returned.
            var notYetLoaded = new AssemblyLocator(new NameValueCollection { { "ApiHost", "Unity.Container" } });
            Assert.Equal("Unity.Container", notYetLoaded.FindOrLoadAssembly(AppDomain.CurrentDomain).GetName().Name);

            // without ApiHost, the default privilix.stg.api.host is looked for, and there is none
            Assert.Throws<FileNotFoundException>(() => new AssemblyLocator(null).FindOrLoadAssembly(AppDomain.CurrentDomain));
        }

        [Fact]
        public void InterfaceInstanceCreator_CreatesTheOnlyImplementation_AndRefusesOthers()
        {
            var creator = new InterfaceInstanceCreator(TestAssembly);

            // One implementation is created; no implementation or two both throw
            // TypeLoadException, and a class as type argument throws ArgumentException.
            Assert.IsType<Once>(creator.CreateInstance<IOnce>());
            Assert.Throws<TypeLoadException>(() => creator.CreateInstance<INever>());
            Assert.Throws<TypeLoadException>(() => creator.CreateInstance<ITwice>());
            Assert.Throws<ArgumentException>(() => creator.CreateInstance<Once>());
        }
    }
}
