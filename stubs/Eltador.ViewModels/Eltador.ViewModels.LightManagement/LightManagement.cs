// Stand-in for the maker's light-management library: which light preset is in force (none: the
// lights of the host document as they are).
namespace Eltador.ViewModels.LightManagement;

public class LightManagement : ObservableObject, ILightManagement
{
    private Guid? _activePreset;

    public Guid? ActivePreset
    {
        get => _activePreset;
        private set => SetProperty(ref _activePreset, value);
    }

    public void ApplyPreset(Guid presetId) => ActivePreset = presetId;

    public void ApplyDefaults() => ActivePreset = null;
}
