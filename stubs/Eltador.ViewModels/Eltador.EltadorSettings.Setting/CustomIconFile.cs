// Stand-in for the maker's settings library: the icon file of an exported standalone.
namespace Eltador.EltadorSettings.Setting;

public class CustomIconFile() : SettingBase<string>("");
