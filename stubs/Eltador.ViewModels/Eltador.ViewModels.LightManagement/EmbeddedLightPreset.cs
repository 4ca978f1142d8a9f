// Stand-in for the maker's light management: a light preset stored inside a document.
namespace Eltador.ViewModels.LightManagement;

public record EmbeddedLightPreset(LightPreset Payload);
