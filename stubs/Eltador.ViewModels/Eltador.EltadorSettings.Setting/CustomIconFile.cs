// Stand-in for the maker's settings library: the icon file of the renderer window (and of an
// exported standalone); empty for the default icon.
namespace Eltador.EltadorSettings.Setting;

public class CustomIconFile() : SettingBase<string>("");
