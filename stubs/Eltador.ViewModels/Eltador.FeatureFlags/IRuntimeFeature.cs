// Stand-in for the maker's feature-flag library: a switch that can change while the program runs.
namespace Eltador.FeatureFlags;

public interface IRuntimeFeature : IFeature
{
    event EventHandler<FeatureChangedEventArgs> FeatureChanged;
}
