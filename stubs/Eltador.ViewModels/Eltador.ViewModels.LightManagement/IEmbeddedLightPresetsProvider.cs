// Stand-in for the maker's light management: the light presets stored inside one document.
namespace Eltador.ViewModels.LightManagement;

public interface IEmbeddedLightPresetsProvider
{
    bool TryGetPayload(Guid id, out EmbeddedLightPreset preset);
}
