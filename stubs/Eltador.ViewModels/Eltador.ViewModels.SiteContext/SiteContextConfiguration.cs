// Stand-in for the maker's site-context library: which surroundings are shown.
namespace Eltador.ViewModels.SiteContext;

public record SiteContextConfiguration(bool ShowBuildings, bool ShowTerrain);
