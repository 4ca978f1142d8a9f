// Stand-in for the maker's settings library: the custom screenshot height.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotResolutionY() : SettingBase<uint>(1080u);
