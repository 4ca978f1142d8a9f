// Stand-in for the maker's settings library: whether screenshots are named without asking.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotAutoFileNameEnabled() : SettingBase<bool>(false);
