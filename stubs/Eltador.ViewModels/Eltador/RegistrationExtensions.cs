// Stand-in for the maker's core library: Autofac registration helpers. Linux counts as macOS (the
// Unix platform the program supports).
using Autofac;
using Autofac.Builder;

namespace Eltador;

public static class RegistrationExtensions
{
    public static IRegistrationBuilder<TLimit, TActivatorData, SingleRegistrationStyle> AsSelfAndImplementedInterfaces<TLimit, TActivatorData>(
        this IRegistrationBuilder<TLimit, TActivatorData, SingleRegistrationStyle> registration)
        where TActivatorData : IConcreteActivatorData =>
        registration.AsSelf().AsImplementedInterfaces();

    /// <summary>Registers the type, configured by <paramref name="configure"/>, on Windows only.</summary>
    public static void RegisterTypeForWindows(this ContainerBuilder builder, Type type,
        Action<IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle>>? configure = null)
    {
        if (OperatingSystem.IsWindows())
        {
            configure?.Invoke(builder.RegisterType(type));
        }
    }

    /// <summary>Registers the type, configured by <paramref name="configure"/>, on macOS (and Linux) only.</summary>
    public static void RegisterTypeForMacos(this ContainerBuilder builder, Type type,
        Action<IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle>>? configure = null)
    {
        if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
        {
            configure?.Invoke(builder.RegisterType(type));
        }
    }
}
