// Stand-in for the maker's settings library: the folder screenshots are saved to without asking.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotAutoFolder() : SettingBase<string>("");
