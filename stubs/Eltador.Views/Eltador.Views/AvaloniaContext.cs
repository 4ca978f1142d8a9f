// Stand-in for the maker's UI library: the container scope that windows and controls resolve
// their services from when Avalonia creates them.
using System.Runtime.CompilerServices;
using Autofac;

namespace Eltador.Views;

public static class AvaloniaContext
{
    private static ILifetimeFactoryComponentContext? _current;

    /// <summary>Set by the application before its first window or control is created.</summary>
    public static ILifetimeFactoryComponentContext Current
    {
        get => _current ?? throw new InvalidOperationException("No Avalonia component context has been set.");
        set => _current = value;
    }

    /// <summary>Wraps a lifetime scope as the context.</summary>
    public static ILifetimeFactoryComponentContext FromScope(ILifetimeScope scope) => new ScopeContext(scope);

    /// <summary>A logger is named after the file of the control that asks for it.</summary>
    public static void Resolve<T>(this IComponentContext context, out T service, [CallerFilePath] string caller = "") where T : notnull
        => service = typeof(T) == typeof(ILogger)
            ? context.Resolve<T>(new TypedParameter(typeof(string), Path.GetFileNameWithoutExtension(caller)))
            : context.Resolve<T>();

    public interface ILifetimeFactoryComponentContext : IComponentContext
    {
        ILifetimeScope BeginLifetimeScope(object tag);

        ILifetimeScope BeginLifetimeScope(object tag, Action<ContainerBuilder> configurationAction);
    }

    private sealed class ScopeContext(ILifetimeScope scope) : ILifetimeFactoryComponentContext
    {
        public Autofac.Core.IComponentRegistry ComponentRegistry => scope.ComponentRegistry;

        public object ResolveComponent(in ResolveRequest request) => scope.ResolveComponent(request);

        public ILifetimeScope BeginLifetimeScope(object tag) => scope.BeginLifetimeScope(tag);

        public ILifetimeScope BeginLifetimeScope(object tag, Action<ContainerBuilder> configurationAction)
            => scope.BeginLifetimeScope(tag, configurationAction);
    }
}
