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
/// The upload providers as RendererHostModule.RegisterUploads registers them, over the cloud
/// clients (registered as WebServicesModule registers them) kept in the test's cloud folder.
/// </summary>
internal static class UploadsRegistrations
{
    public static void Register(ContainerBuilder builder, string cloudFolder)
    {
        builder.RegisterInstance(new LocalCloudFolder(cloudFolder));
        builder.RegisterType<PanoramaClient>().As<IPanoramaClient>().SingleInstance();
        builder.RegisterType<AccountPanoramaApiClient>().As<IAccountPanoramaApiClient>().SingleInstance();
        builder.RegisterType<OnlineWebStandaloneClient>().As<IOnlineWebStandaloneClient>().SingleInstance();
        builder.RegisterType<AccountWebStandaloneClient>().As<IAccountWebStandaloneClient>().SingleInstance();
        builder.RegisterType<WebStandaloneMigrationClient>().As<IWebStandaloneMigrationClient>().SingleInstance();
        builder.RegisterType<ChaosAccountManager>().As<IChaosAccountManager>().SingleInstance();
        builder.RegisterType<UserDataProvider>().As<IUserDataProvider>().SingleInstance();

        builder.RegisterType<CloudAccountPanoramaProvider>().As<IAccountPanoramaProvider>().SingleInstance();
        builder.RegisterType<CloudAccountWebStandaloneProvider>().As<IAccountWebStandaloneProvider>().SingleInstance();
        builder.RegisterType<LocalPanoramaProvider>().As<ILocalPanoramaProvider>();
        builder.RegisterType<OnlineWebStandaloneProvider>().As<IOnlineWebStandaloneProvider>();
        builder.RegisterType<UploadsMigrationController>().As<IUploadsMigrationController>().SingleInstance();
        builder.RegisterType<UploadsMigrationDataProvider>().As<IUploadsMigrationDataProvider>().SingleInstance();
    }

    /// <summary>The uploads with what they need from the rest of the program, signed in.</summary>
    public static async Task<IContainer> BuildAsync(TestDirectories directories)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule(new NamedLoggerFactoryModule(new RecordingLoggerFactory()));
        builder.RegisterInstance(directories).As<IApplicationDirectories>();
        builder.RegisterType<NativeFileSystemProvider>().As<IFileSystemProvider>();
        builder.RegisterType<ShutdownManager>().As<IShutdownManager>().SingleInstance();
        builder.RegisterType<EltadorLicense>().As<IEltadorLicense>().SingleInstance();
        builder.RegisterType<Eltador.Time.DateTimeProvider>().As<Eltador.Time.IDateTimeProvider>();
        Register(builder, Path.Combine(directories.Root, "Cloud"));
        var container = builder.Build();
        await container.Resolve<IChaosAccountManager>().EnsureInitializedAsync();
        return container;
    }
}
