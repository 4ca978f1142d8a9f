// Stand-in for the maker's basic types: the artistic rendering styles.
namespace Eltador.BasicTypes;

public enum ArtMode
{
    None,
    Disabled = None,
    Sketch,
    Watercolor,
    PaperModel,
}
