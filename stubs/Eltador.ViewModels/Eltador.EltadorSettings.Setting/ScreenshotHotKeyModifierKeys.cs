// Stand-in for the maker's settings library: the modifier keys of the screenshot hotkey, as
// Avalonia KeyModifiers flags.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotHotKeyModifierKeys() : SettingBase<int>(0);
