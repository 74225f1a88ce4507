// Part of the CMS stand-in (EPiServer.* is not served here): the initialization engine; runs the modules at start in dependency order.
using System.Reflection;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.StandIn;

/// <summary>
/// The modules are the classes implementing <see cref="IInitializableModule"/> that carry
/// [InitializableModule] or [ModuleDependency]; a module runs after the modules it depends on.
/// Configurable modules add their services before the container is built.
/// </summary>
public class InitializationModules
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(InitializationModules));
    private readonly List<IInitializableModule> _modules;
    private readonly List<IInitializableModule> _initialized = [];

    public InitializationModules(IEnumerable<Type> types)
    {
        var candidates = types
            .Where(t => t.IsClass && !t.IsAbstract && typeof(IInitializableModule).IsAssignableFrom(t)
                && (t.IsDefined(typeof(InitializableModuleAttribute), false) || t.IsDefined(typeof(ModuleDependencyAttribute), false)))
            .Distinct()
            .OrderBy(t => t.FullName, StringComparer.Ordinal)
            .ToList();
        _modules = Order(candidates).Select(t => (IInitializableModule)Activator.CreateInstance(t)!).ToList();
    }

    private static List<Type> Order(List<Type> modules)
    {
        var ordered = new List<Type>();
        var state = new Dictionary<Type, bool>(); // false: being visited, true: done
        void Visit(Type module)
        {
            if (state.TryGetValue(module, out var done))
            {
                if (!done) throw new InvalidOperationException($"Initialization modules depend on each other in a circle at {module.FullName}.");
                return;
            }
            state[module] = false;
            foreach (var dependency in module.GetCustomAttributes<ModuleDependencyAttribute>(false).SelectMany(a => a.Dependencies))
            {
                if (modules.Contains(dependency)) Visit(dependency);
            }
            state[module] = true;
            ordered.Add(module);
        }
        modules.ForEach(Visit);
        return ordered;
    }

    public void ConfigureContainer(IServiceCollection services)
    {
        var context = new ServiceConfigurationContext();
        foreach (var module in _modules.OfType<IConfigurableModule>()) module.ConfigureContainer(context);
    }

    /// <summary>Runs the modules in one service scope, so scoped services resolve as in a request.</summary>
    public void Initialize(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        using var ambientScope = ServiceLocator.UseScope(scope.ServiceProvider);
        var engine = new InitializationEngine(scope.ServiceProvider);
        foreach (var module in _modules)
        {
            Log.Log(Level.Debug, $"Initializing {module.GetType().FullName}.");
            module.Initialize(engine);
            _initialized.Add(module);
        }
    }

    public void Uninitialize(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        using var ambientScope = ServiceLocator.UseScope(scope.ServiceProvider);
        var engine = new InitializationEngine(scope.ServiceProvider);
        foreach (var module in Enumerable.Reverse(_initialized))
        {
            try { module.Uninitialize(engine); }
            catch (Exception ex) { Log.Log(Level.Error, $"Uninitializing {module.GetType().FullName} failed.", ex); }
        }
        _initialized.Clear();
    }
}
