using Autofac;
using Chaos.CloudCollaboration.Adapter.Client;
using Eltador.Accounts.Services;
using Eltador.Endpoints;
using Eltador.FileSystem;
using Eltador.License;
using Eltador.Panorama.Client;
using Eltador.RendererHost.Uploads;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.UploadsMigration;
using Eltador.ViewModels.WebStandalone;
using Eltador.WebStandalone.Client;

namespace Eltador.RendererHost.Tests.Uploads;

/// <summary>
/// The program's registrations (RendererHostModule, with the cloud clients of WebServicesModule)
/// with the cloud folder in the test's folder.
/// </summary>
internal static class UploadsRegistrations
{
    public static void Register(ContainerBuilder builder, string cloudFolder) =>
        builder.RegisterInstance(new LocalCloudFolder(cloudFolder));

    /// <summary>The uploads with what they need from the rest of the program, signed in.</summary>
    public static async Task<IContainer> BuildAsync(TestDirectories directories)
    {
        var container = Renderer.RendererContainer.Build(new Renderer.RendererSession(), new Renderer.TestCad(), directories,
            builder => Register(builder, Path.Combine(directories.Root, "Cloud")));
        await container.Resolve<IChaosAccountManager>().EnsureInitializedAsync();
        return container;
    }
}
