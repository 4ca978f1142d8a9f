// Stand-in for the maker's feature-flag library: a flag is on when the environment variable
// ELTADOR_FEATURE_<NAME> is set to 1 or true.
namespace Eltador.FeatureFlags;

public class FeatureFlagProvider : IFeatureFlagProvider
{
    public IFeature NewWindowEmbedding { get; } = new EnvironmentFlag("NEWWINDOWEMBEDDING");

    private sealed class EnvironmentFlag(string name) : IFeature
    {
        public string Name => name;
        public bool IsEnabled => Environment.GetEnvironmentVariable("ELTADOR_FEATURE_" + name) is "1" or "true";
    }
}
