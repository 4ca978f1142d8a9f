// Stand-in for the maker's site-context library: its registrations.
using Autofac;
using Eltador.ViewModels.SiteContext;

namespace Eltador.SiteContext;

public class SiteContextModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<SiteContextState>().SingleInstance();
        builder.RegisterType<SiteContextController>().As<ISiteContextController>().SingleInstance();
    }
}
