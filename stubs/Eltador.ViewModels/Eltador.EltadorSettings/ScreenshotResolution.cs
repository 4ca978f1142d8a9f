// Stand-in for the maker's settings library: the screenshot size choices.
namespace Eltador.EltadorSettings;

public enum ScreenshotResolution
{
    AsPresented,
    HD,
    FullHD,
    UltraHD,
    Custom,
}
