// Stand-in for the maker's light-management library: light presets.
namespace Eltador.ViewModels.LightManagement;

public interface ILightManagement
{
    /// <summary>The preset in force; null for the host document's own lights.</summary>
    Guid? ActivePreset { get; }

    void ApplyPreset(Guid presetId);
    void ApplyDefaults();
}
