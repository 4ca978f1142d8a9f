// Stand-in for the maker's feature-flag library: one switch.
namespace Eltador.FeatureFlags;

public interface IFeature
{
    string Name { get; }
    bool IsEnabled { get; }
}
