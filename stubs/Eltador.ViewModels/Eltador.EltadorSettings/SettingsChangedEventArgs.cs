// Stand-in for the maker's settings library: which settings changed.
namespace Eltador.EltadorSettings;

public class SettingsChangedEventArgs(IReadOnlyCollection<Type> changedSettings) : EventArgs
{
    public IReadOnlyCollection<Type> ChangedSettings { get; } = changedSettings;
}
