// Stand-in for the maker's UI theme: lets the controls Avalonia creates resolve their services
// from the program's container.
using Autofac;
using Avalonia;
using Eltador.Views;

namespace Eltador.AvaloniaTheme;

public static class InjectedResourcesExtensions
{
    public static AppBuilder WithInjectedResourcesFrom(this AppBuilder builder, ILifetimeScope lifetimeScope)
    {
        AvaloniaContext.Current = AvaloniaContext.FromScope(lifetimeScope);
        return builder;
    }
}
