// Stand-in for the maker's site-context library: shows the site context in the renderer; the
// program only creates it with the renderer instance.
namespace Eltador.ViewModels.SiteContext;

public class SiteContextController : ISiteContextController;
