// Stand-in for the maker's UI theme: where images named by URL are loaded from.
using Eltador.Network;

namespace Eltador.AvaloniaTheme;

public static class ImageConverter
{
    public static IHttpLoader? HttpImageLoader { get; set; }
}
