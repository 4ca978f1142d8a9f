// Stand-in for the maker's settings library: the screenshot file type.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotDefaultExtension() : SettingBase<string>("png");
