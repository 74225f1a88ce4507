using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using StructureMap;

namespace Dorvatix.CMS.AiAssistant
{
    /// <summary>
    /// Per-request scope over a nested container; it resolves the same way as
    /// StructureMapDependencyResolver.
    /// </summary>
    public class StructureMapDependencyScope : IDependencyScope
    {
        private readonly IContainer _container;

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="container"></param>
        public StructureMapDependencyScope(IContainer container)
        {
            // A null container is rejected here, so later calls never need to check for it.
            _container = container ?? throw new ArgumentNullException("container");
        }

        /// <summary>
        /// Gets the Service.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // Unregistered interfaces or abstract types give null; concrete types are built even
            // when they are not registered.
            return serviceType.IsAbstract || serviceType.IsInterface ? _container.TryGetInstance(serviceType) : _container.GetInstance(serviceType);
        }

        /// <summary>
        /// Gets the list of Services
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _container.GetAllInstances(serviceType).Cast<object>();
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Disposing the nested container releases the instances it created for this scope.
            _container.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
