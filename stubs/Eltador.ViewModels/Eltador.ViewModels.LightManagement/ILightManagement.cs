// Stand-in for the maker's light-management library: light presets.
namespace Eltador.ViewModels.LightManagement;

public interface ILightManagement
{
    Guid? ActivePreset { get; }

    void ApplyPreset(Guid presetId);
    void ApplyDefaults();
}
