using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Http.Dependencies;
using StructureMap;

namespace Dorvatix.CMS.AiAssistant
{
    /// <summary>
    /// Implements the MVC and the WEB APi dependency resolver interfaces.
    /// </summary>
    public class StructureMapDependencyResolver : System.Web.Mvc.IDependencyResolver, System.Web.Http.Dependencies.IDependencyResolver
    {
        private readonly IContainer _container;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="container"></param>
        public StructureMapDependencyResolver(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public object GetService(System.Type serviceType)
        {
            // Interfaces and abstract types go through TryGetInstance, which gives null when
            // nothing is registered, letting Web API and MVC fall back to their own defaults;
            // concrete types go through GetInstance, which can build unregistered classes.
            return serviceType.IsInterface || serviceType.IsAbstract ? GetInterfaceService(serviceType) : GetConcreteService(serviceType);
        }

        /// <summary>
        /// Gets the services.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public IEnumerable<object> GetServices(System.Type serviceType)
        {
            // Returns an empty sequence, not null, when no instances are registered.
            return _container.GetAllInstances(serviceType).Cast<object>();
        }

        /// <summary>
        /// Gets the concrete service.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        private object GetConcreteService(System.Type serviceType)
        {
            return _container.GetInstance(serviceType);
        }

        /// <summary>
        /// Gets the interface service.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        private object GetInterfaceService(System.Type serviceType)
        {
            return _container.TryGetInstance(serviceType);
        }

        /// <summary>
        /// Begins the scope.
        /// </summary>
        /// <returns></returns>
        public IDependencyScope BeginScope()
        {
            // Each scope gets a nested container, so instances built within one request are
            // disposed with that scope and not with the root container.
            return new StructureMapDependencyScope(_container.GetNestedContainer());
        }

        public void Dispose()
        {
            // Disposes the root container that was passed in, which is shared with the rest of the
            // application.
            _container.Dispose();
        }
    }
}
