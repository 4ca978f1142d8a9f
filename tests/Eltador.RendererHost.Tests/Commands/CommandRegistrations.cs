using Autofac;
using Eltador.FeatureFlags;
using Eltador.RendererHost.Commands;
using Eltador.SiteContext;
using Eltador.ViewModels.UploadsMigration;

namespace Eltador.RendererHost.Tests.Commands;

/// <summary>
/// The commands' state as RendererHostModule registers it (CommandState as ICommandState), with
/// the maker's states it reads, for the tests' containers.
/// </summary>
internal static class CommandRegistrations
{
    public static void Register(ContainerBuilder builder)
    {
        builder.RegisterType<CommandState>().AsSelf().As<ICommandState>();
        builder.RegisterType<FeatureFlagProvider>().As<IFeatureFlagProvider>().SingleInstance();
        builder.RegisterType<SiteContextState>().SingleInstance();
        builder.RegisterType<UploadsMigrationState>().SingleInstance();
    }
}
