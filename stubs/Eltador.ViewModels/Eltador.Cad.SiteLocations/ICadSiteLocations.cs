// Stand-in for the CAD link library: the host's site locations part, which the program only registers.
namespace Eltador.Cad.SiteLocations;

public interface ICadSiteLocations;
