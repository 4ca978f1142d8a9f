// Stand-in for the maker's feature-flag library: switches for features being rolled out.
namespace Eltador.FeatureFlags;

public interface IFeatureFlagProvider
{
    IFeature NewWindowEmbedding { get; }
}
