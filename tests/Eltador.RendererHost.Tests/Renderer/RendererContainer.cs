/*
 * Builds the test's dependency container from the program's modules, replaces the renderer
 * session, folders and CAD host with test ones, and starts the renderer. StartAsync resolves the
 * settings updater and runs the caller's hook before the renderer starts, so services that react
 * to the start exist by then. Callers get both the session and the container back and dispose
 * them.
 */
using Autofac;
using Autofac.Core;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.FileSystem;
using Eltador.Hmd;
using Eltador.Integration;
using Eltador.License;
using Eltador.RendererApi;
using Eltador.RendererHost.ApplicationState;
using Eltador.RendererHost.EltadorSettings;
using Eltador.RendererHost.RendererState;
using Eltador.RendererHost.WorldTransfer;
using Eltador.Settings;
using Eltador.VideoRecording;
using Eltador.ViewModels;
using Eltador.ViewModels.Auralization;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.PaperModel;
using Eltador.ViewModels.Renderer;
using Eltador.Views.Collaboration;
using Eltador.Views.PaperModel;
using Eltador.Views.VideoRecording;
using Eltador.Views.ViewManagement;

namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// The renderer-side classes registered as RendererHostModule registers them, around a renderer
/// session, with the CAD host's side from <see cref="TestCad"/>.
/// </summary>
internal static class RendererContainer
{
    /// <summary>
    /// Builds the container, makes the services that must see the renderer's start, then starts it.
    /// </summary>
    public static async Task<(RendererSession Session, IContainer Container)> StartAsync(TestCad cad, TestDirectories directories,
        Action<ContainerBuilder>? configure = null, Action<IContainer>? beforeStart = null)
    {
        var session = new RendererSession();
        var container = Build(session, cad, directories, configure);
        // Created before the start so it is already in place when the renderer starts.
        container.Resolve<IRendererSettingsUpdater>();
        beforeStart?.Invoke(container);
        await session.StartRendererAsync();
        return (session, container);
    }

    public static IContainer Build(RendererSession session, TestCad cad, TestDirectories directories,
        Action<ContainerBuilder>? configure = null)
    {
        var builder = new ContainerBuilder();
        // Loggers go to the session's log factory, each named after the type that asks for it.
        builder.RegisterModule(new NamedLoggerFactoryModule(session.Logs));
        builder.RegisterModule<Eltador.FeatureFlags.FeatureFlagsModule>();
        builder.RegisterModule<RendererHostModule>();

        // The test's renderer session, folders and CAD host in place of the program's.
        builder.RegisterInstance(session.Instance).As<IEltadorInstance>().As<IEltadorApiInstanceProvider>();
        // These instances are registered after the program's module, and Autofac uses the last
        // registration for a service, so they take the place of the program's.
        builder.RegisterInstance(directories).As<IApplicationDirectories>();
        // One TestCad instance serves every CAD host interface, so calls through any of them reach
        // the same object and its Calls list.
        builder.RegisterInstance(cad).As<ICadDocuments>().As<ICadRenderingSync>().As<ICadEnvironment>()
            .As<Eltador.Cad.ICadStoredRenderings>().As<ICadViews>().As<Eltador.Cad.EmbeddedData.ICadEmbeddedData>();
        // Every request for a rendering session gives the same TestCad.
        builder.Register<Func<ICadRenderingSession>>(_ => () => cad);
        // The scene starts empty.
        builder.Register(_ => new EltadorScene(new Dictionary<ModelEntityId, Eltador.SceneModel.SceneItem>()));
        // Caller registrations come last, so they can replace any registration above.
        configure?.Invoke(builder);
        return builder.Build();
    }
}
