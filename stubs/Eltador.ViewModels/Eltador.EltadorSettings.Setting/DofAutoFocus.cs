// Stand-in for the maker's settings library: whether depth of field focuses automatically.
namespace Eltador.EltadorSettings.Setting;

public class DofAutoFocus() : SettingBase<bool>(true);
