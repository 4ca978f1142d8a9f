// Stand-in for the maker's basic types: how the renderer draws for the eyes.
namespace Eltador.BasicTypes.Modern;

public enum StereoMode
{
    Monoscopic,
    SideBySide,
    Anaglyph,
}
