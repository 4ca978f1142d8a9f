// Stand-in for the maker's basic types: the screenshot size choices. Capturing the window as it is
// presented goes by three names.
namespace Eltador.BasicTypes;

public enum ScreenshotResolution
{
    AsPresented,
    WYSIWYG = AsPresented,
    FullWindow = AsPresented,
    HD,
    FullHD,
    UltraHD,
    Custom,
    CustomResolution = Custom,
}
