// Stand-in for the maker's CAD integration library: its registrations.
using Autofac;

namespace Eltador.Integration;

public class IntegrationModule : Module
{
    protected override void Load(ContainerBuilder builder) =>
        builder.RegisterType<ViewportContextProvider>().AsSelf().As<IViewportContextProvider>().SingleInstance();
}
