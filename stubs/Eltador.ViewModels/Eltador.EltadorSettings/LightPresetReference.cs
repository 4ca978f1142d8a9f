// Stand-in for the maker's settings library: the light preset a view is linked to.
namespace Eltador.EltadorSettings;

public record LightPresetReference(Guid Id, string Name);
