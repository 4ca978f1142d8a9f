// Stand-in for the maker's settings library: the screenshot size choice.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotResolution() : SettingBase<BasicTypes.ScreenshotResolution>(BasicTypes.ScreenshotResolution.AsPresented);
