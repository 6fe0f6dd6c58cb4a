using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Unity;
using Unity.Resolution;

namespace privilix.stg.api.foundation.dependencies
{
    /// <summary>
    /// Given any IUnityContainer, will use this container as the root and create a child-container for each 'scope'.
    /// In WebApi, each web request begins a new scope. When injecting into an ApiController, IDependencyResolver will use this class to first
    /// create a new child-container from the root-container created by the host process, call CreateInstance(contolleryType) on the child container, then
    /// dispose of the child-container after the Get[Instance|Services] call gets back to us. 
    /// </summary>
    internal class UnityDependencyResolver : IDependencyResolver
    {
        private IUnityContainer _Container { get; }


        /// <summary>
        /// Require a non-null container to be supplied in the ctor. The container param is the ROOT container supplied by the host process.
        /// For web api integration, we should NOT register dependencies like DbContext with this ROOT container. The ROOT container instance
        /// lives for the life of the AppDomain and disposable dependencies like DbContext should be cleaned up on each request.
        /// </summary>
        /// <param name="container"></param>
        public UnityDependencyResolver(IUnityContainer container)
        {
            _Container = container ?? throw new ArgumentNullException("container");
        }

        public IDependencyScope BeginScope()
        {
            // Web API begins one scope per request. The child container and its
            // hierarchical-lifetime instances are disposed with the scope.
            return new UnityDependencyResolver(_Container.CreateChildContainer());
        }

        public void Dispose()
        {
            // On the root resolver this disposes the root container itself.
            _Container.Dispose();
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return _Container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // Null tells Web API to fall back to its default handling, e.g. creating the
                // controller itself.
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return _Container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }
    }
}
