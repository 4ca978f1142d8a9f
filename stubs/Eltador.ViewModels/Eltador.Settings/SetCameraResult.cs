// Stand-in for the maker's renderer-settings library: how a camera move ended.
namespace Eltador.Settings;

public enum SetCameraResult
{
    None,
    Reached,
    NotPossible,
}
