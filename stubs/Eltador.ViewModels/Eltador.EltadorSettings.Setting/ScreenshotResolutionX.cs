// Stand-in for the maker's settings library: the custom screenshot width.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotResolutionX() : SettingBase<uint>(1920u);
