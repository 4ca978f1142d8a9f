// Stand-in for the maker's feature-flag library: a runtime switch's new state.
namespace Eltador.FeatureFlags;

public class FeatureChangedEventArgs(bool isEnabled) : EventArgs
{
    public bool IsEnabled { get; } = isEnabled;
}
