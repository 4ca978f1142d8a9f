// Stand-in for the maker's renderer-settings library: how a camera move ended.
namespace Eltador.Settings;

public enum SetCameraResult
{
    /// <summary>Not sent yet: queued in an aggregation context.</summary>
    None,
    Reached,
    NotPossible,
}
