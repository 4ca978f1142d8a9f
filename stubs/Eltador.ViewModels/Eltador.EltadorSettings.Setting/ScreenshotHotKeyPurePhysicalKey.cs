// Stand-in for the maker's settings library: the key of the screenshot hotkey, as an Avalonia
// PhysicalKey; 0 (None) for no hotkey.
namespace Eltador.EltadorSettings.Setting;

public class ScreenshotHotKeyPurePhysicalKey() : SettingBase<int>(0);
