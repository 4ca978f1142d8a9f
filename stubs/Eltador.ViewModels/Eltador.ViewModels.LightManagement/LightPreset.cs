// Stand-in for the maker's light management: a named set of light intensities.
namespace Eltador.ViewModels.LightManagement;

public record LightPreset(Guid Id, string Name);
