// Stand-in for the maker's feature-flag library: one switch.
namespace Eltador.FeatureFlags;

public interface IFeatureFlag
{
    bool IsEnabled { get; }
}
