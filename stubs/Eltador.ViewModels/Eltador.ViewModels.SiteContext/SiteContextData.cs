// Stand-in for the maker's site-context library: the surroundings stored with a document.
namespace Eltador.ViewModels.SiteContext;

public record SiteContextData(double Latitude, double Longitude, double RadiusMeters);
