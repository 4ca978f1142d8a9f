// Stand-in for the maker's feature-flag library: its registrations.
using Autofac;

namespace Eltador.FeatureFlags;

public class FeatureFlagsModule : Module
{
    protected override void Load(ContainerBuilder builder) =>
        builder.RegisterType<FeatureFlagProvider>().As<IFeatureFlagProvider>().SingleInstance();
}
