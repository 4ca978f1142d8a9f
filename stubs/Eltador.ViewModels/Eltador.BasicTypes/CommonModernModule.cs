// Stand-in for the maker's common library: its registrations (network, sign-in).
using Autofac;
using Eltador.Accounts.Services;
using Eltador.Network;

namespace Eltador.BasicTypes;

public class CommonModernModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<HttpLoader>().As<IHttpLoader>().SingleInstance();
        builder.RegisterType<WebProxyProvider>().As<IWebProxyProvider>().SingleInstance();
        builder.RegisterType<Chaos.CloudIntegration.Adapter.Client.AiLimitsApiClient>()
            .As<Chaos.CloudIntegration.Adapter.Client.IAiLimitsApiClient>().SingleInstance();
        builder.RegisterType<Core.DeletionQueue>().As<FileSystem.IDeletionQueue>().AsSelf().SingleInstance();
        builder.RegisterType<Chaos.CloudCollaboration.Adapter.Client.AccountPanoramaApiClient>()
            .As<Chaos.CloudCollaboration.Adapter.Client.IAccountPanoramaApiClient>().SingleInstance();
        builder.RegisterType<ChaosAccountManager>().As<IChaosAccountManager>().SingleInstance();
        builder.RegisterType<UserDataProvider>().As<IUserDataProvider>().SingleInstance();
    }
}
