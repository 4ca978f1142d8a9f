// Stand-in for the maker's UI theme: the product's own icons.
namespace Eltador.AvaloniaTheme;

public enum EltadorIconKeys
{
    Screenshot,
    Video,
    Panorama,
    BatchRender,
    Export,
}
